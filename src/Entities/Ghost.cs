/*
 * Flying mob driven by a four-state machine. In move, it drifts half a pixel per frame along its
 * direction with a sine sway across it. At the edge of its GhostBounds area it either reverses
 * (bounce) or cycles through fadeout, reset to its starting edge, fadein and back to move. The
 * bounds rectangle is looked up by id on each update until found, and the state machine does not
 * run until then. Colliders are switched off at fadeout and back on when move resumes.
 */
using System;
using Shipwreck.Content;
using Shipwreck.Graphics;
using Shipwreck.Physics;
using Shipwreck.State;
using Shipwreck.Utility;
using Microsoft.Xna.Framework;

namespace Shipwreck.Entities
{
	class Ghost : Mob, ICanFly
	{
		private class FadeIn : State<Ghost>
		{
			public override void OnUpdate()
			{
				// Alpha climbs 15 per frame, so from 0 it reaches 255 after 17 frames; the clamp
				// keeps the byte cast in range.
				Owner.sprite.Color.A = (byte)MathHelper.Clamp(Owner.sprite.Color.A + 15, 0, 255);

				if( Owner.sprite.Color.A == 255 )
					ChangeState( "move" );

				base.OnUpdate();
			}
		}

		private class FadeOut : State<Ghost>
		{
			public override void OnEnter()
			{
				// The collider stays off through fadeout, reset and fadein until Move turns it
				// back on.
				Owner.Collider.IsEnabled = false;
				base.OnEnter();
			}

			public override void OnUpdate()
			{
				Owner.sprite.Color.A = (byte)MathHelper.Clamp(Owner.sprite.Color.A - 15, 0, 255);

				if( Owner.sprite.Color.A == 0 )
					ChangeState( "reset" );

				base.OnUpdate();
			}
		}

		private class Move : State<Ghost>
		{
			private int waveTime;

			public override void OnEnter()
			{
				Owner.Collider.IsEnabled = true;
				base.OnEnter();
			}

			public override void OnUpdate()
			{
				waveTime++;

				// Sway is ±2 pixels with a period of about 63 frames (2π×10).
				var waveOffset = (float) Math.Sin( waveTime / 10.0f ) * 2;

				switch(Owner.direction)
				{
				case Direction.Down:
					Owner.Position.X = Owner.startPos.X + waveOffset;
					Owner.Position.Y += 0.5f;

					// Adding 8 tests a point 8 pixels past the centre, matching the sprite's (8,
					// 8) origin.
					if( Owner.Position.Y + 8 >= Owner.ghostBounds.Bottom )
					{
						if( Owner.bounce )
							Owner.direction = Direction.Up;
						else
							ChangeState( "fadeout" );
					}
					break;
				case Direction.Up:
					Owner.Position.X = Owner.startPos.X - waveOffset;
					Owner.Position.Y -= 0.5f;

					if( Owner.Position.Y - 8 <= Owner.ghostBounds.Top )
					{
						if( Owner.bounce )
							Owner.direction = Direction.Down;
						else
							ChangeState( "fadeout" );
					}
					break;
				case Direction.Right:
					// Horizontal facing is set only here and in the Left case; vertical movement
					// keeps whatever mirroring was last set.
					Owner.sprite.Mirror = Mirror.None;
					Owner.Position.X += 0.5f;
					Owner.Position.Y = Owner.startPos.Y + waveOffset;

					if( Owner.Position.X + 8 >= Owner.ghostBounds.Right )
					{
						if( Owner.bounce )
							Owner.direction = Direction.Left;
						else
							ChangeState( "fadeout" );
					}
					break;
				case Direction.Left:
					Owner.sprite.Mirror = Mirror.Horizontal;
					Owner.Position.X -= 0.5f;
					Owner.Position.Y = Owner.startPos.Y - waveOffset;

					if( Owner.Position.X - 8 <= Owner.ghostBounds.Left )
					{
						if( Owner.bounce )
							Owner.direction = Direction.Right;
						else
							ChangeState( "fadeout" );
					}
					break;
				}
			}
		}

		private class Reset : State<Ghost>
		{
			public override void OnEnter()
			{
				// Puts the ghost 8 pixels inside the edge it starts from for its direction, so it
				// crosses the full span again; the cross-axis position stays where the sway last
				// left it.
				switch (Owner.direction)
				{
				case Direction.Down:
					Owner.Position.Y = Owner.ghostBounds.Top + 8;
					break;
				case Direction.Up:
					Owner.Position.Y = Owner.ghostBounds.Bottom - 8;
					break;
				case Direction.Right:
					Owner.Position.X = Owner.ghostBounds.Left + 8;
					break;
				case Direction.Left:
					Owner.Position.X = Owner.ghostBounds.Right - 8;
					break;
				}

				ChangeState("fadein");
			}
		}

		private readonly bool bounce;

		private readonly StateMachine<Ghost> stateMachine = new StateMachine<Ghost>();

		private Direction direction;

		private Rectangle ghostBounds;
		private readonly string ghostBoundsId;

		private readonly AnimatedSprite sprite;
		private SpriteCollider spriteCollider;

		private Vector2 startPos;

		public override bool CanBeStunned
		{
			get { return false; }
		}

		[MapConstructor]
		public Ghost(string id, Rectangle bounds, Direction direction, string ghostBounds, [Optional(false)] bool bounce, [Optional(DropItem.None)] DropItem item)
			: base(id, bounds, item)
		{
			DrawOrder = 10;
			ghostBoundsId = ghostBounds;
			this.direction = direction;
			this.bounce = bounce;
			// startPos is the line the sway oscillates around; Position comes from the base
			// constructor.
			startPos = Position;

			var texture = TextureDB.GetTexture("ghost");
			sprite = new AnimatedSprite(texture.Texture)
			         	{
			         		Origin = new Point(8, 8),
			         		SourceRect = texture.SourceRectangle
			         	};

			sprite.AddAnimations(TextureDB.GetSpriteAnimations("ghost"), new Point(texture.SourceRectangle.X, texture.SourceRectangle.Y));
			sprite.SetAnimation("move");

			Graphic = sprite;

			var cl = new ColliderList();
			Collider = cl;

			cl.Add(spriteCollider = new SpriteCollider(sprite));
			// Collision uses both the sprite shape and a fixed 14×11 box starting at (-7, -5).
			cl.Add(new RectangleCollider(new Rectangle(-7, -5, 14, 11)));

			itemDropHeight = 10;

			stateMachine.Owner = this;
			stateMachine.AddState("fadein", new FadeIn());
			stateMachine.AddState("move", new Move());
			stateMachine.AddState("fadeout", new FadeOut());
			stateMachine.AddState("reset", new Reset());

			stateMachine.ChangeState("move");
		}

		public override void DebugDraw(IDrawer drawer, Camera camera)
		{
			base.DebugDraw(drawer, camera);

			if (!ghostBounds.IsEmpty)
			{
				var b = ghostBounds.Translate((-camera.Position).ToPoint());
				drawer.FillRectangle(b, Color.White.ColorWithAlpha(0.5f));
			}
		}

		protected override void OnMobUpdate()
		{
			if( ghostBounds.IsEmpty )
			{
				// A missing or wrongly typed bounds entity leaves ghostBounds empty, so the lookup
				// is retried on the next update.
				var bounds = World.FindEntity( ghostBoundsId ) as GhostBounds;

				if( bounds == null )
					return;

				ghostBounds = bounds.Bounds;
			}

			stateMachine.Update();
		}
	}
}
