using System;
using System.Collections.Generic;
using Shipwreck.Audio;
using Shipwreck.Graphics;
using Shipwreck.Physics;
using Shipwreck.Utility;
using Microsoft.Xna.Framework;

namespace Shipwreck.Entities
{
	/// <summary>
	/// Shared pit logic that pulls entities able to fall in, shrinks them, and then removes them.
	/// For the player, it hands off to OnPlayerFellInHole.
	/// </summary>
	abstract class HoleBase : Entity
	{
		private readonly Rectangle bounds;
		private readonly List<Entity> entitiesInBounds = new List<Entity>();

		protected HoleBase(string id, Rectangle bounds)
		{
			// A very low draw order keeps the hole under everything standing on it.
			DrawOrder = -1000;

			Name = id;
			Mask = (int)Masks.Hole;

			Position = bounds.Center.ToVector2();

			this.bounds = bounds;
			// The world-space bounds and the collider are both shrunk 2px per side, so standing on
			// the rim does not start a fall.
			this.bounds.Inflate(-2, -2);

			bounds = new Rectangle(-bounds.Width / 2, -bounds.Height / 2, bounds.Width, bounds.Height);
			bounds.Inflate(-2, -2);

			Collider = new RectangleCollider(bounds);
		}

		public override void DebugDraw(IDrawer drawer, Camera camera)
		{
			// draw hole bounds for debugging purposes
			var debugBounds = bounds.Translate((-camera.Position).ToPoint());
			drawer.FillRectangle(debugBounds, Color.Aqua.ColorWithAlpha(0.2f));
		}

		public override void Update()
		{
			entitiesInBounds.Clear();
			World.FindEntitiesIntersectingArea(bounds, entitiesInBounds);

			foreach (var e in entitiesInBounds)
			{
				// See if the entity can fall into holes
				var fallHole = e as ICanFallInHoles;

				if (fallHole == null)
					continue;

				// If the entity is flying, don't move it
				if (e is ICanFly && ((ICanFly) e).IsFlying)
					continue;

				// see if the entity is within the hole's X bounds
				// only for the player, since mobs can be clipped inside the hole to offset their entrance
				var player = e as Player;

				if (player != null)
				{
					if (!bounds.Intersects(player.FallInHoleBounds))
						continue;
				}

				fallHole.OnFallingDownHole();

				Rectangle entityBounds;

				if (player != null)
				{
					entityBounds = player.FallInHoleBounds;

					// The sound is tied to input still being on, so it plays only on the first
					// update of the fall.
					if (player.EnableInput)
						Sfx.Play("fall_down_hole_player");

					// disable player movement so he can fall down the hole
					player.EnableInput = false;
					player.Collider.IsEnabled = false;
				}
				else
				{
					if (!e.PlayedSoundFallingInHole)
					{
						Sfx.Play("fall_down_hole_other");
						e.PlayedSoundFallingInHole = true;
					}

					e.IsActive = false;
					entityBounds = e.QueryCollider.WorldBounds;
					entityBounds.Inflate(-1, -1);
				}

				// push the entity back from the edge of the hole if it's too close.
				var pushDirection = Vector2.Zero;

				// This nudges the entity 1px inward per update until its bounds fit inside the
				// hole.
				if (entityBounds.Left <= bounds.Left)
					pushDirection.X++;
				else if (entityBounds.Right >= bounds.Right)
					pushDirection.X--;

				if (entityBounds.Top <= bounds.Top)
					pushDirection.Y++;
				else if (entityBounds.Bottom >= bounds.Bottom)
					pushDirection.Y--;

				if (pushDirection.LengthSquared() > 0)
					e.Position += pushDirection;

				// The bounds shrink to at most 2x2 around their centre, so a large entity counts
				// as inside once its middle is in.
				entityBounds.Inflate(Math.Min((2 - entityBounds.Width) / 2, 0), Math.Min((2 - entityBounds.Height) / 2, 0));

				// make the player fall down the hole
				if (bounds.Contains(entityBounds))
				{
					fallHole.OnFellInHole();

					if (player != null)
					{
						// Scale shrinks by 8% per update. Going from 1 to below 0.2 takes about 20
						// updates, or fewer if the starting length is √2.
						player.AnimatedSprite.Scale *= 0.92f;

						if (player.AnimatedSprite.Scale.Length() < 0.2f)
						{
							// Input and collision are turned back on before the map changes, so
							// the player arrives able to move.
							player.EnableInput = true;
							player.Collider.IsEnabled = true;
							OnPlayerFellInHole(player);
						}
					}
					else
					{
						var s = fallHole.Sprite;
						s.Scale *= 0.92f;

						if (s.Scale.Length() < 0.2f)
						{
							// remove from the world
							var mob = e as Mob;

							// Only mobs are recorded as removed, so they stay gone when the map
							// reloads.
							if (mob != null)
								State.GameStateManager.CurrentState.MapState.EntityRemoved(e.Name);

							World.Remove(e);
						}
					}
				}
			}

			base.Update();
		}

		protected abstract void OnPlayerFellInHole(Player player);
	}
}
