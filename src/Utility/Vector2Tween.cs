using Microsoft.Xna.Framework;
using Shipwreck.Graphics;

namespace Shipwreck.Utility
{
	/// <summary>
	/// When started with a target graphic, each updated value is also written to its Offset.
	/// </summary>
	public class Vector2Tween : Tween<Vector2>
	{
		private Graphic target;

		public Vector2Tween()
			: base(Vector2.Lerp)
		{
		}

		public Vector2Tween(Vector2 start, Vector2 end, int duration, ScaleFunc scaleFunc, Graphic target)
			: this()
		{
			Start(start, end, duration, scaleFunc, target);
		}

		public void Start(Vector2 start, Vector2 end, int duration, ScaleFunc scaleFunc, Graphic target)
		{
			Start(start, end, duration, scaleFunc);
			this.target = target;
		}

		public override void Update()
		{
			if (State != TweenState.Running)
				return;

			base.Update();
			if (target != null)
				target.Offset = CurrentValue;
		}
	}
}
