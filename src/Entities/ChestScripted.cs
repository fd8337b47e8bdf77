/*
 * A chest with no contents and no interaction of its own. It only shows the closed or open frame
 * of the "chest" texture and keeps its open flag in step with the map state under its id.
 */
using Microsoft.Xna.Framework;
using Shipwreck.Graphics;
using Shipwreck.State;
using Shipwreck.Utility;

namespace Shipwreck.Entities
{
    internal class ChestScripted : Entity
    {
        private readonly Rectangle closedRect;
        private readonly Rectangle openRect;
        private readonly Sprite sprite;

        /// <summary>
        /// Loaded from map state in the constructor, and set only by Open.
        /// </summary>
        public bool IsOpen { get; private set; }

        [MapConstructor]
        public ChestScripted(string id, Rectangle bounds) : base()
        {
            Name = id;
            Mask = (int)Masks.CollidableObjectLow;
            Position = new Vector2(bounds.X, bounds.Y);

            var texture = TextureDB.GetTexture("chest");
            closedRect = new Rectangle(texture.SourceRectangle.X, texture.SourceRectangle.Y, 16, 16);
            openRect = new Rectangle(texture.SourceRectangle.X + 16, texture.SourceRectangle.Y, 16, 16);

            Graphic = sprite = new Sprite(texture.Texture);
            IsOpen = GameStateManager.CurrentState.MapState.IsChestOpened(id);
            sprite.SourceRect = IsOpen ? openRect : closedRect;
        }

        public void Open()
        {
            // Repeated calls do nothing, so the map state is written at most once per instance.
            if (IsOpen) return;
            IsOpen = true;
            sprite.SourceRect = openRect;
            GameStateManager.CurrentState.MapState.ChestOpened(Name);
        }
    }
}
