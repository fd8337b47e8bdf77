/*
 * A lantern that throws a short flame in front of the player. Use refuses while a 60-update
 * cooldown runs. Otherwise it adds the lantern to the owner's world, starts the cooldown, spawns a
 * PoofFlame and sends 1 damage, with knockback and no screen shake, to each entity that touches an
 * 8x8 box beside the owner. Update counts the cooldown down while the lantern is in a world and
 * removes it when the count reaches zero. ForceStop clears the cooldown and removes it at once.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Shipwreck.Audio;
using Shipwreck.Physics;
using Shipwreck.Utility;

namespace Shipwreck.Entities.EntityItems
{
    class Lantern : EntityItem<Player>
    {
        private const int cooldownLength = 60;
        /// <summary>
        /// Reused on every Use to collect the hit entities, so no list is made per flame.
        /// </summary>
        private readonly List<Entity> entities = new List<Entity>();
        /// <summary>
        /// Counts down from cooldownLength in Update; while it is above zero, further uses in the
        /// same world are refused.
        /// </summary>
        private int cooldownTimer;

        public Lantern()
        {
        }

        public override void ForceStop()
        {
            cooldownTimer = 0;
            World.Remove(this);

            base.ForceStop();
        }

        public override void Update()
        {
            // Reaching zero here is what takes the lantern back out of the world.
            if (cooldownTimer > 0)
            {
                cooldownTimer--;
                if (cooldownTimer == 0)
                    World.Remove(this);
            }

            base.Update();
        }

        public override bool Use()
        {
            // A lantern in no world has nothing pending, so the cooldown is simply cleared.
            if (World == null)
                cooldownTimer = 0;
            else if (World != Owner.World)
            {
                World.Remove(this);
                cooldownTimer = 0;
            }
            else if (cooldownTimer > 0)
                return false;

            Owner.World.Add(this);
            cooldownTimer = cooldownLength;
            Sfx.Play("fire_light");

            // Worked example: owner at (100, 50) facing Down gives X = 100 - 4 = 96 and Y = 58, a
            // box spanning 96..104 by 58..66 with centre (100, 62); facing Up gives Y = 50 - 8 - 8
            // = 34.
            var area = new Rectangle(0, 0, 8, 8);
            switch (Owner.Facing)
            {
                case Direction.Down:
                    area.X = (int)Owner.Position.X - area.Width / 2;
                    area.Y = (int)Owner.Position.Y + 8;
                    break;
                case Direction.Up:
                    area.X = (int)Owner.Position.X - area.Width / 2;
                    area.Y = (int)Owner.Position.Y - 8 - area.Height;
                    break;
                case Direction.Right:
                    area.X = (int)Owner.Position.X + 8;
                    area.Y = (int)Owner.Position.Y - area.Height / 2;
                    break;
                case Direction.Left:
                    area.X = (int)Owner.Position.X - 8 - area.Width;
                    area.Y = (int)Owner.Position.Y - area.Height / 2;
                    break;
            }

            // One DamageData instance is shared by every entity hit by this flame.
            var data = new DamageData
                       {
                           DamageAmount = 1,
                           Knockback = true,
                           SuppressScreenShake = true,
                           Weapon = this
                       };

            Owner.World.Add(new PoofFlame(area.Center.ToVector2()));

            // FindEntitiesIntersectingArea appends to its output, so results from the previous
            // flame must be cleared first.
            entities.Clear();
            // Entities with a query collider count on any overlap; entities without one count only
            // if their position lies inside the box.
            Owner.World.FindEntitiesIntersectingArea(area, entities);
            foreach (var entity in entities)
            {
                // ignore player so he doesn't get hurt
                if (entity != Owner)
                    entity.OnMessageReceived(Owner, Messages.Damage, data);
            }

            return true;
        }
    }
}
