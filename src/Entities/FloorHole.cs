/*
 * Hole that, once the player has fully fallen in, loads another map: the named targetMap, or by
 * default the current map's base name joined to floor minus one, so base "cave" on floor 3 gives
 * "cave_2".
 */
using System;
using Shipwreck.Layers;
using Shipwreck.Utility;
using Microsoft.Xna.Framework;

namespace Shipwreck.Entities
{
	class FloorHole : HoleBase
	{
		private readonly string targetMap;

		[MapConstructor]
		public FloorHole(string id, Rectangle bounds, [Optional("")] string targetMap)
			: base(id, bounds)
		{
			this.targetMap = targetMap;
		}

		protected override void OnPlayerFellInHole(Player player)
		{
			var target = String.IsNullOrEmpty(targetMap)
				? String.Format("{0}_{1}", GameLayer.Instance.Map.BaseName, GameLayer.Instance.Map.Floor - 1)
				: targetMap;

			GameLayer.Instance.LoadMap(target, string.Empty);
		}
	}
}
