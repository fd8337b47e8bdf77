namespace Shipwreck.Utility
{
	public abstract class State<T>
	{
		internal StateMachine<T> Machine { get; set; }

		/// <summary>
		/// The machine's owner, so it must be set on the machine before a state is entered.
		/// </summary>
		public T Owner => Machine.Owner;

		public void ChangeState(string name)
		{
			Machine.ChangeState(name);
		}

		public virtual void OnEnter()
		{
		}

		public virtual void OnExit()
		{
		}

		public virtual void OnUpdate()
		{
		}
	}
}
