/*
 * A torch that can be lit and put out. It shows or hides a separate flame entity to match its lit
 * state, and it goes out on its own after a countdown. Trigger messages can toggle or extinguish
 * it, and a hit from a lantern lights it. The IsLit setter keeps the flame's visibility, the
 * countdown and the static LitTorches list in step, and every other path changes state through
 * that setter.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Shipwreck.Utility;

namespace Shipwreck.Entities
{
	internal class Torch : Entity, IAlwaysUpdate
	{
		/// <summary>
		/// Shared by all torches and kept up by the IsLit setter; the Contains check prevents the
		/// same torch from being added twice.
		/// </summary>
		public static List<Torch> LitTorches = new List<Torch>();
		private const int flameLifeMax = 600;
		public bool NoTimeOut;

		private readonly Graphics.Sprite sprite;
		private readonly Flame flame;
		private bool lit;
		private int flameLife;
		private readonly string trigger, triggerExtinguish;

		public bool IsLit {
			get { return lit; }
			set {
				if (lit != value) {
					lit = value;
					if (lit) {
						flame.IsVisible = true;
						flame.RandomizeFrame();
						// Lighting the torch restarts the countdown at the full 600 updates.
						flameLife = flameLifeMax;
						if (!LitTorches.Contains(this)) {
							LitTorches.Add(this);
						}
					} else {
						flame.IsVisible = false;
						LitTorches.Remove(this);
					}
				}
			}
		}

		[MapConstructor]
		public Torch(string id, Rectangle bounds, [Optional(false)]bool lit, [Optional(false)] bool litForever, [Optional("")]string trigger, [Optional("")]string triggerExtinguish)
		{
			Name = id;
			Mask = (int)Masks.CollidableObjectHigh;
			Position = bounds.Center.ToVector2();
			this.trigger = trigger;
			this.triggerExtinguish = triggerExtinguish;

			flame = new Flame(Position - new Vector2(1, 2)) { DrawOrder = -1 };

			var texture = Graphics.TextureDB.GetTexture("torch");
			Graphic = sprite = new Graphics.Sprite(texture.Texture) { Offset = new Vector2(-bounds.Width / 2, -bounds.Height / 2), SourceRect = texture.SourceRectangle };

			bounds = bounds.Translate((-Position).ToPoint());
			bounds.Height -= 2;
			Collider = new Physics.RectangleCollider(bounds);

			// The field is first set to the opposite value so that the IsLit setter sees a change
			// and runs. For example, with lit false the field becomes true, and setting IsLit to
			// false then hides the flame.
			this.lit = !lit;
			IsLit = lit;
			NoTimeOut = litForever;
		}

		public override void OnMessageReceived(Entity sender, int messageId, object messageData)
		{
			if (messageId == Messages.Trigger && !string.IsNullOrEmpty(trigger) && (string)messageData == trigger)
				IsLit = !IsLit;
			if (IsLit && messageId == Messages.Trigger && !string.IsNullOrEmpty(triggerExtinguish) &&(string)messageData == triggerExtinguish)
				IsLit = false;
			// If the torch is already lit, the setter does nothing, so the flame life is reset
			// here instead.
			if (messageId == Messages.Damage && ((DamageData)messageData).Weapon is EntityItems.Lantern) {
				IsLit = true;
				flameLife = flameLifeMax;
			}
		}

		public override void OnStart()
		{
			// The flame is its own entity and must be added to the world separately.
			World.Add(flame);
			base.OnStart();
		}

		public override void Update()
		{
			if (NoTimeOut)
				return;
			// For example, 600 updates after lighting, flameLife reaches 0 and the torch goes out,
			// unless NoTimeOut returned early.
			if (lit && flameLife > 0) {
				--flameLife;
				if (flameLife == 0)
					IsLit = false;
			}
		}
	}
}
