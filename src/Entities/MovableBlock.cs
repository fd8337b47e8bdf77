/*
 * A block that the player moves through PlayerPushed messages, with a sliding sound kept alive
 * while pushes keep arriving. Each push sweeps the block by the push's SignX and SignY against
 * barriers. A blocked push stops the sound; an unblocked one refreshes a four-frame timer, and
 * Update stops the sound when that timer runs out. With storePosition, the position is read from
 * the map state at construction and written back after each push.
 */
namespace Shipwreck.Entities
{
    using Audio;
    using Graphics;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Audio;
    using Physics;
    using State;
    using Utility;

    internal class MovableBlock : Entity
    {
        private readonly bool storePosition;
        private SoundEffectInstance moveSound;
        private int soundLife;

        [MapConstructor]
        public MovableBlock(
            string id,
            Rectangle bounds,
            string tileset,
            int tile,
            [Optional(false)]
            bool storePosition)
        {
            this.Name = id;
            this.Mask = (int)(Masks.MovableObject | Masks.CollidableObject);
            this.Position = bounds.Center.ToVector2();
            this.HelpAroundCorners = true;

            AtlasTexture texture = TextureDB.GetTexture(tileset);
            this.Graphic = new Sprite(texture.Texture)
                               {
                                   SourceRect = texture.GetFrameRect(tile),
                                   Origin = new Point(Maps.MapConstants.TileSize / 2, Maps.MapConstants.TileSize / 2)
                               };

            // This centers the collider on Position and shrinks it by 1 pixel on each side: 16x16
            // bounds become (-7,-7,14,14).
            bounds = new Rectangle(-bounds.Width / 2, -bounds.Height / 2, bounds.Width, bounds.Height);
            bounds.Inflate(-1, -1);
            this.Collider = new RectangleCollider(bounds);

            this.storePosition = storePosition;
            if (storePosition)
            {
                // The map's center position is the fallback when nothing has been stored for this
                // id.
                this.Position = GameStateManager.CurrentState.MapState.GetEntityPosition(id, this.Position);
            }
        }

        public override void OnMessageReceived(Entity sender, int messageId, object messageData)
        {
            if (messageId == Messages.PlayerPushed)
            {
                var data = (PlayerPushData)messageData;

                // The sweep reports in hitMask what it ran into.
                int hitMask;
                // A blocked sweep that hit anything other than the player alone stops the sound.
                if (this.Sweep(new Vector2(data.SignX, data.SignY), (int)(Masks.Player | Masks.Tiles | Masks.CollidableObject | Masks.ScreenBarrier | Masks.WorldEdge | Masks.MovableObjectBarrier), out hitMask) && hitMask != (int)Masks.Player)
                {
                    if (this.moveSound != null)
                    {
                        this.moveSound.Stop();
                        this.moveSound = null;
                    }
                }
                else
                {
                    // This allows four updates between pushes before Update stops the sound.
                    this.soundLife = 4;

                    if (this.moveSound == null)
                    {
                        this.moveSound = Sfx.GetCue("movable_block_slide");
                        this.moveSound.Play();
                    }
                }

                // The position is saved after every push, whether or not the block moved.
                if (this.storePosition)
                {
                    GameStateManager.CurrentState.MapState.SetEntityPosition(this.Name, this.Position);
                }
            }
        }

        public override void Update()
        {
            base.Update();

            // This keeps counting below zero while idle; only the test for zero or below matters.
            this.soundLife--;
            if (this.soundLife <= 0
                &&
                    this.moveSound != null)
            {
                this.moveSound.Stop();
                this.moveSound = null;
            }
        }
    }
}
