using System.Collections.Generic;

namespace Shipwreck.Utility
{
	/// <summary>
	/// Named states of one owner; only the current state is updated.
	/// </summary>
	public class StateMachine<T>
	{
		private readonly Dictionary<string, State<T>> states = new Dictionary<string, State<T>>();

		public T Owner { get; set; }
		public State<T> CurrentState { get; private set; }
		public string CurrentStateName { get; private set; }

		public void AddState(string name, State<T> state)
		{
			state.Machine = this;
			states.Add(name, state);
		}

		/// <summary>
		/// Runs OnExit of the current state, then OnEnter of the new one.
		/// </summary>
		public void ChangeState(string name)
		{
			var state = states[name];
			if (CurrentState != null)
				CurrentState.OnExit();
			CurrentState = state;
			CurrentStateName = name;
			state.OnEnter();
		}

		public void Update()
		{
			CurrentState.OnUpdate();
		}
	}
}
