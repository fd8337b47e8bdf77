/*
 * Invisible trigger area that loads another map at a named marker when the player enters it, and
 * plays a stairs sound for stair portals. playerInArea makes it fire only on entry, not on every
 * frame the player stays inside. OnStart sets playerInArea when the player already stands in the
 * area, so arriving on a portal does not trigger it. All checks pause while a script animates the
 * player.
 */
using Microsoft.Xna.Framework;
using Shipwreck.Audio;
using Shipwreck.Graphics;
using Shipwreck.Layers;
using Shipwreck.Utility;

namespace Shipwreck.Entities
{
	internal class Portal : Entity, IAlwaysUpdate
	{
		private readonly Rectangle bounds;
		private readonly PortalType portalType;
		private readonly string targetMap;
		private readonly string targetMarker;
		private bool playerInArea;

		[MapConstructor]
		public Portal(string id, Rectangle bounds, string targetMap, string targetMarker,
		              [Optional(PortalType.Normal)] PortalType portalType)
		{
			Name = id;
			this.bounds = bounds;
			// Grown by one pixel on every side, so the area is 2 pixels wider and taller than the
			// map rectangle.
			this.bounds.Inflate(1, 1);
			this.targetMap = targetMap;
			this.targetMarker = targetMarker;
			this.portalType = portalType;
			IsVisible = false;
		}

		public override void DebugDraw(IDrawer drawer, Camera camera)
		{
			Rectangle box = bounds.Translate((-camera.Position).ToPoint());
			drawer.FillRectangle(box, Color.ForestGreen.ColorWithAlpha(0.5f));
		}

		public override void OnStart()
		{
			if (!Player.Instance.IsAnimatingInScript)
			{
				if (World.FindEntityInArea(bounds, (int)Masks.Player) != null)
				{
					playerInArea = true;
				}
			}
		}

		public override void Update()
		{
			if (!Player.Instance.IsAnimatingInScript)
			{
				if (World.FindEntityInArea(bounds, (int)Masks.Player) != null)
				{
					if (!playerInArea)
					{
						var layer = LayerManager.FindLayerByType<GameLayer>();
						switch (portalType)
						{
							case PortalType.StairsUp:
								Sfx.Play("stairs_up");
								break;
							case PortalType.StairsDown:
								Sfx.Play("stairs_down");
								break;
						}
						layer.LoadMap(targetMap, targetMarker);
						playerInArea = true;
					}
				}
				else
				{
					// Leaving the area re-arms the portal for the next entry.
					playerInArea = false;
				}
			}
		}
	}
}
