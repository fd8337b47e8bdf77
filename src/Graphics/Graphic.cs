/*
 * Base for drawable pieces attached to an entity: subclasses implement Draw and may override
 * Update and OnEntityChanged.
 */
using Microsoft.Xna.Framework;
using Shipwreck.Entities;

namespace Shipwreck.Graphics
{
    public abstract class Graphic
    {
        public bool IsVisible = true;
        public Vector2 Offset;
        private Entity entity;

        public Entity Entity
        {
            get { return entity; }
            internal set
            {
                // The hook runs on every assignment, including null or the same entity.
                entity = value;
                OnEntityChanged();
            }
        }

        public abstract void Draw(IDrawer drawer, Camera camera);

        public virtual void Update()
        {
        }

        protected virtual void OnEntityChanged()
        {
        }
    }
}
