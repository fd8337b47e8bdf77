/*
 * Bit flags for collision layers. Each single member is a distinct bit from 1 to 1 << 20, and
 * members are combined with | into sets. The composites group barriers: FlyingMobMovementBarriers
 * leaves out CollidableObjectLow, and MobSweepBarriers adds AITileCollider to MobMovementBarriers.
 */
using System;

namespace Shipwreck.Entities
{
	[Flags]
	public enum Masks
	{
		None = 0,

		Player                  = 1,
		Enemy                   = 1 << 1,
		Tiles                   = 1 << 2,
		CollidableObjectHigh    = 1 << 3,
		NPC                     = 1 << 4,
		ScreenBarrier           = 1 << 5,
		BreakableObject         = 1 << 6,
		MovableObject           = 1 << 7,
		Pickup                  = 1 << 8,
		Hole                    = 1 << 9,
		Projectile              = 1 << 10,
		WorldEdge               = 1 << 11,
		Boss                    = 1 << 12,
		Shield                  = 1 << 13,
		Door                    = 1 << 14,
		CollidableObjectLow     = 1 << 15,
		AITileCollider          = 1 << 16,
		DamagingHazard          = 1 << 17,
		ImpactSwitch            = 1 << 18,
		MovableObjectBarrier    = 1 << 19,
		Sword                   = 1 << 20,

		CollidableObject       = CollidableObjectHigh | CollidableObjectLow,
		MobMovementBarriers     = Tiles | CollidableObject | ScreenBarrier | WorldEdge | Shield,
		MobSweepBarriers        = MobMovementBarriers | AITileCollider,
		FlyingMobMovementBarriers = Tiles | CollidableObjectHigh | ScreenBarrier | WorldEdge | Shield,
		/// <summary>
		/// ~0 sets every bit, including bits that no member uses.
		/// </summary>
		All                     = ~0
	}
}
