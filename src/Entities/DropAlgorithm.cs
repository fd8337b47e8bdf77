/*
 * Rolls an optional item drop for an entity from arrow, apple and coin chances built from the
 * current game state, the map and the kind of entity. The chances are tested in that order and the
 * first success is returned, so each call yields at most one drop. Swamp monsters never drop
 * anything.
 */
using Shipwreck.Content;
using Shipwreck.State;
using Shipwreck.Utility;

namespace Shipwreck.Entities
{
    static class DropAlgorithm
    {
        public static DropInfo? NextDrop(Entity entity)
        {
            if (entity is SwampMonster)
            {
                return null;
            }

            var state = GameStateManager.CurrentState;
            // Apple chance falls by .05 per apple held and rises by up to .2 as health drops. For
            // example, 1 apple at 3 of 6 health gives .15 - .05 + .2 * .5 = .2, while full health
            // with 3 or more apples brings it to zero or below.
            var appleDropChance = .15f - .05f * state.Apples + .2f * (1f - ((float)state.Health / state.HealthMax));
            var coinDropChance = .4f;
            var arrowDropChance = state.HasItem("bow") ? .05f : 0f;
            var maxCoinDrops = 9;

            // Map bonuses stack with the entity-type multipliers below; the seaside cave needs an
            // exact name match, while the other two areas match any map name containing them.
            if (state.Map == "seasidecave")
            {
                coinDropChance += .2f;
                appleDropChance += .05f;
            }

            if (state.Map.Contains("veiledcavern") || state.Map.Contains("forgottensand"))
            {
                coinDropChance *= .95f;
                appleDropChance *= .95f;
            }

            // Tiles and pots lower the coin maximum and scale chances down; pots also replace the
            // arrow chance with a fixed .12 even when the bow is not owned.
            if (entity is CutableTile)
            {
                appleDropChance *= .9f;
                coinDropChance *= .8f;
                maxCoinDrops = 3;
            }
            else if (entity is Pot)
            {
                appleDropChance *= .65f;
                coinDropChance *= .8f;
                arrowDropChance = .12f;
                maxCoinDrops = 3;
            }

            // Doubling comes after the pot override, so a pot in a dungeon with fewer than 6
            // arrows rolls arrows at .24.
            if (state.IsInDungeon && state.Arrows < 6)
            {
                // boost arrow drops in dungeons
                arrowDropChance *= 2;
            }

            Random.NextFloat();

            // Each later roll happens only if the earlier ones failed, which lowers its overall
            // odds. For example, arrow .05 then apple .2 gives the apple a .95 * .2 = .19 overall
            // chance.
            if (Random.Chance(arrowDropChance))
            {
                return new DropInfo
                           {
                               Item = DropItem.ArrowBundle,
                               Count = 1
                           };
            }

            if (Random.Chance(appleDropChance))
            {
                return new DropInfo
                           {
                               Item = DropItem.Apple,
                               Count = 1
                           };
            }
            
            if (Random.Chance(coinDropChance))
            {
                return new DropInfo
                {
                    Item = DropItem.Coin,
                    Count = Random.Next(1, maxCoinDrops)
                };
            }

            return null;
        }
    }
}
