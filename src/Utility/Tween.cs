namespace Shipwreck.Utility
{
	/// <summary>
	/// Moves a value from start to end over a number of Update calls, eased by a ScaleFunc.
	/// </summary>
	public class Tween<T> : ITween<T>
		where T : struct
	{
		private readonly LerpFunc<T> lerpFunc;
		private T end;
		private int duration;
		private int elapsed;
		private ScaleFunc scaleFunc;

		public Tween(LerpFunc<T> lerpFunc)
		{
			this.lerpFunc = lerpFunc;
		}

		public TweenState State { get; private set; } = TweenState.Stopped;
		public T StartValue { get; private set; }
		public T CurrentValue { get; private set; }

		public void Start(T start, T end, int duration, ScaleFunc scaleFunc)
		{
			StartValue = start;
			CurrentValue = start;
			this.end = end;
			this.duration = duration;
			this.scaleFunc = scaleFunc;
			elapsed = 0;
			State = TweenState.Running;
		}

		public void Pause()
		{
			if (State == TweenState.Running)
				State = TweenState.Paused;
		}

		public void Resume()
		{
			if (State == TweenState.Paused)
				State = TweenState.Running;
		}

		public void Stop(StopBehavior stopBehavior)
		{
			if (stopBehavior == StopBehavior.ForceComplete)
				CurrentValue = end;
			State = TweenState.Stopped;
		}

		public virtual void Update()
		{
			if (State != TweenState.Running)
				return;

			elapsed++;
			// A scale function such as out-and-back can end away from 1, so the last value is
			// still computed; a scaled 1 gives end exactly.
			float scaled = scaleFunc(elapsed >= duration ? 1f : (float)elapsed / duration);
			CurrentValue = scaled == 1f ? end : lerpFunc(StartValue, end, scaled);
			if (elapsed >= duration)
				State = TweenState.Stopped;
		}
	}
}
