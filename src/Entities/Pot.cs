/*
 * Breakable pot placed from map data. Any damage message plays a sound, spawns a break effect,
 * removes the pot and drops items. The first break drops firstItem and later breaks drop
 * repeatItem; which case applies is stored per pot id in the map state and read back in the
 * constructor. A configured item of DropItem.None hands the choice to the drop algorithm.
 */
using Microsoft.Xna.Framework;
using Shipwreck.Audio;
using Shipwreck.Content;
using Shipwreck.Graphics;
using Shipwreck.Physics;
using Shipwreck.State;
using Shipwreck.Utility;

namespace Shipwreck.Entities
{
	internal class Pot : Entity
	{
		private readonly int firstItemQuantity;
		private readonly DropItem firstItem;
		private readonly int repeatItemQuantity;
		private readonly DropItem repeatItem;
		private bool isRepeatItem;

		[MapConstructor]
		public Pot(string id, Rectangle bounds, [Optional(DropItem.None)] DropItem firstItem,
		           [Optional(0)] int firstItemQuantity, [Optional(DropItem.None)] DropItem repeatItem,
		           [Optional(0)] int repeatItemQuantity)
		{
			Mask = (int)(Masks.BreakableObject | Masks.CollidableObjectLow);
			Name = id;
			Position = bounds.Center.ToVector2();
			AtlasTexture texture = TextureDB.GetTexture("pot");
			Graphic = new Sprite(texture.Texture) { SourceRect = texture.SourceRectangle, Origin = new Point(8, 8) };
			Collider = new ColliderList(new SpriteCollider(Graphic as Sprite), new RectangleCollider(new Rectangle(-7, -5, 14, 12)));
			this.firstItem = firstItem;
			this.firstItemQuantity = firstItemQuantity;
			this.repeatItem = repeatItem;
			this.repeatItemQuantity = repeatItemQuantity;
			// True when the map state records that this pot was broken before.
			isRepeatItem = GameStateManager.CurrentState.MapState.GetEntityState(id);
		}

		public override void OnMessageReceived(Entity sender, int messageId, object messageData)
		{
			if (messageId == Messages.Damage)
			{
				Sfx.Play("pot_broken");
				World.SpawnPotBreak(Position);
				World.Remove(this);
				if (isRepeatItem)
				{
					SpawnItem(repeatItem, repeatItemQuantity);
				}
				else
				{
					SpawnItem(firstItem, firstItemQuantity);
				}
				isRepeatItem = true;
				// Records the break under the pot's id so that a pot built later with the same id
				// takes the repeat drop.
				GameStateManager.CurrentState.MapState.SetEntityState(Name, true);
			}
		}

		private void SpawnItem(DropItem item, int quantity)
		{
			if (item == DropItem.None)
			{
				// The drop algorithm may return nothing, and then nothing drops. A configured
				// quantity above zero overrides its count; for example, quantity 3 with an
				// algorithm drop of 1 coin spawns 3 coins.
				DropInfo? drop = DropAlgorithm.NextDrop(this);
				if (!drop.HasValue) return;
				item = drop.Value.Item;
				quantity = (quantity > 0 ? quantity : drop.Value.Count);
			}
			switch (item)
			{
				case DropItem.SmallKey:
					// A key ignores the quantity and spawns exactly one.
					World.SpawnSmallKey(Position, 2, Vector2.Zero, false);
					break;
				case DropItem.Apple:
					for (int i = 0; i < quantity; i++)
					{
						// Each item is launched along -UnitY turned by a random angle within 45
						// degrees either way. A quantity of zero spawns none.
						Vector2 dir = -Vector2.Rotate(Vector2.UnitY, Random.NextFloat(-MathHelper.PiOver4, MathHelper.PiOver4));

						World.SpawnApple(Position, 3, dir);
					}
					break;
				case DropItem.Bread:
					for (int i = 0; i < quantity; i++)
					{
						Vector2 dir = -Vector2.Rotate(Vector2.UnitY, Random.NextFloat(-MathHelper.PiOver4, MathHelper.PiOver4));

						World.SpawnBread(Position, 3, dir);
					}
					break;
				case DropItem.Coin:
					for (int i = 0; i < quantity; i++)
					{
						Vector2 dir = -Vector2.Rotate(Vector2.UnitY, Random.NextFloat(-MathHelper.PiOver4, MathHelper.PiOver4));

						World.SpawnCoin(Position, 3, dir);
					}
					break;
				case DropItem.ArrowBundle:
					for (int i = 0; i < quantity; i++)
					{
						Vector2 dir = -Vector2.Rotate(Vector2.UnitY, Random.NextFloat(-MathHelper.PiOver4, MathHelper.PiOver4));

						World.SpawnArrowBundle(Position, 3, dir);
					}
					break;
			}
		}
	}
}
