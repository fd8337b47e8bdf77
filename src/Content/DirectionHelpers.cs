/*
 * Converts between Direction values, their names and unit vectors, and picks a facing from a
 * movement vector. Only movement along a single axis sets a facing outright, while the
 * two-argument form also lets a diagonal flip the previous facing to its opposite. Y grows
 * downward, so Up is negative Y when mapping either way.
 */
using Microsoft.Xna.Framework;

namespace Shipwreck.Content
{
	public static class DirectionHelpers
	{
		/// <summary>
		/// Any value other than the four directions gives an empty string, and AsStringLower does
		/// the same.
		/// </summary>
		public static string AsString(this Direction direction)
		{
			switch (direction)
			{
				case Direction.Right:
					return "Right";
				case Direction.Left:
					return "Left";
				case Direction.Up:
					return "Up";
				case Direction.Down:
					return "Down";
				default:
					return string.Empty;
			}
		}

		public static string AsStringLower(this Direction direction)
		{
			switch (direction)
			{
				case Direction.Right:
					return "right";
				case Direction.Left:
					return "left";
				case Direction.Up:
					return "up";
				case Direction.Down:
					return "down";
				default:
					return string.Empty;
			}
		}

		/// <summary>
		/// Zero or diagonal movement falls through to Right, so (0,0) and (1,-1) both give Right.
		/// </summary>
		public static Direction GetDirectionFromVector(this Vector2 movement)
		{
			if (movement.Y == 0)
			{
				if (movement.X > 0)
					return Direction.Right;

				if (movement.X < 0)
					return Direction.Left;
			}
			else if (movement.X == 0)
			{
				if (movement.Y > 0)
					return Direction.Down;

				if (movement.Y < 0)
					return Direction.Up;
			}

			return Direction.Right;
		}

		/// <summary>
		/// A diagonal keeps previousFacing unless one component points against it: facing Right
		/// with (-1,1) gives Left, and facing Down with (1,1) stays Down. Zero movement returns
		/// previousFacing.
		/// </summary>
		public static Direction GetDirectionFromVector(Direction previousFacing, Vector2 movement)
		{
			if (movement.Y == 0)
			{
				if (movement.X > 0)
					return Direction.Right;

				if (movement.X < 0)
					return Direction.Left;
			}
			else if (movement.X == 0)
			{
				if (movement.Y > 0)
					return Direction.Down;

				if (movement.Y < 0)
					return Direction.Up;
			}
			else
			{
				// Prevent switching to vertical if still holding on an
				// axis.
				switch (previousFacing)
				{
					case Direction.Down:
						if (movement.Y < 0)
							return Direction.Up;
						break;
					case Direction.Up:
						if (movement.Y > 0)
							return Direction.Down;
						break;
					case Direction.Right:
						if (movement.X < 0)
							return Direction.Left;
						break;
					case Direction.Left:
						if (movement.X > 0)
							return Direction.Right;
						break;
				}
			}

			return previousFacing;
		}

		public static Vector2 ToVector2(this Direction direction)
		{
			switch (direction)
			{
				case Direction.Right:
					return Vector2.UnitX;
				case Direction.Left:
					return -Vector2.UnitX;
				case Direction.Up:
					return -Vector2.UnitY;
				case Direction.Down:
					return Vector2.UnitY;
				default:
					return Vector2.Zero;
			}
		}
	}
}
