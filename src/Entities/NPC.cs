/*
 * Runs a map NPC that stands in place, shows a still pose for its facing direction, and can be
 * talked to for a script or a line of text. The game asks CanInteract to check that the player is
 * next to the NPC and facing it, then calls Interact. Interact turns the NPC toward the player,
 * runs the content, and restores the old facing when it ends. Update redraws the facing pose every
 * frame unless a script drives the animation through IsAnimatingInScript. OnStart must cache the
 * player before FacePlayer can run.
 */
using Microsoft.Xna.Framework;
using Shipwreck;
using Shipwreck.Content;
using Shipwreck.Graphics;
using Shipwreck.Layers;
using Shipwreck.Physics;
using Shipwreck.Script;
using Shipwreck.State;
using Shipwreck.Text;
using Shipwreck.Utility;
using System;
using System.IO;


namespace Shipwreck.Entities
{
    class NPC : Entity, IInteractable
    {
        /// <summary>
        /// While true, Update only runs the base update, and the Facing setter leaves the chosen
        /// walk animation playing, so a script can animate the NPC.
        /// </summary>
        public bool IsAnimatingInScript;

        protected Direction defaultFacing;
        protected Direction facing;
        protected ScriptData script;
        protected bool talkOverCounter;
        protected TextData text;
        protected bool watchPlayer;

        private readonly string id;
        private readonly AnimatedSprite sprite;

        private Player player;


        public Direction Facing
        {
            get { return facing; }
            // Picks the animation for the new direction and then freezes it on a still frame
            // unless a script is animating the NPC.
            set
            {
                facing = value;

                switch (facing)
                {
                    case Direction.Down:
                        sprite.SetAnimation("down");
                        break;

                    case Direction.Up:
                        sprite.SetAnimation("up");
                        break;

                    case Direction.Right:
                        sprite.SetAnimation("right");
                        break;

                    case Direction.Left:
                        sprite.SetAnimation("left");
                        break;
                }

                if (!IsAnimatingInScript)
                {
                    StopAnimating();
                }
            }
        }


        /// <summary>
        /// Builds the sprite from an atlas texture and starts the NPC facing down and not
        /// animating.
        /// </summary>
        public NPC(string textureName)
        {
            // A path or file name such as "folder/guard.png" becomes "guard", used both as the
            // Name and, lowercased, as the texture key.
            textureName = Path.GetFileNameWithoutExtension(textureName);

            Mask = (int)Masks.NPC;
            Name = textureName;
            Collider = new RectangleCollider(new Rectangle(-7, -7, 14, 14));

            AtlasTexture atlasTexture = TextureDB.GetTexture(textureName.ToLower());

            sprite = new AnimatedSprite(atlasTexture.Texture) { Origin = new Point(8, 8) };

            // An atlas region 64 pixels wide gets the standing animation set; any other width gets
            // the standard set.
            if (atlasTexture.SourceRectangle.Width == 64)
            {
                AnimationHelper.AddStandingHumanAnimations(sprite, atlasTexture);
            }
            else
            {
                AnimationHelper.AddStandardHumanAnimations(sprite, atlasTexture);
            }

            sprite.SetAnimation("down");
            StopAnimating();

            Graphic = sprite;
        }

        /// <summary>
        /// Map-loaded form: the tileset picks the sprite through the texture constructor, and the
        /// map id then replaces the Name that constructor set.
        /// </summary>
        [MapConstructor]
        public NPC(string id,
                    Rectangle bounds,
                    string tileset,
                    [Optional("")] string script,
                    [Optional("")] string text,
                    [Optional(false)] bool watchPlayer,
                    [Optional(Direction.Down)] Direction facing,
                    [Optional(false)] bool talkOverCounter)
            : this(tileset)
        {
            this.id = id;
            Name = id;
            Position = bounds.Center.ToVector2();

            // An empty or missing script or text name leaves the field null; with both null,
            // CanInteract always refuses.
            this.script = string.IsNullOrEmpty(script) ? null : ScriptDB.GetScript(script);
            this.text = string.IsNullOrEmpty(text) ? null : TextDB.GetText(text);

            // Sets the field before the property so defaultFacing also records the starting
            // direction; the property then applies the matching frozen animation.
            this.facing = this.defaultFacing = facing;
            this.Facing = facing;
            StopAnimating();

            this.watchPlayer = watchPlayer;
            this.talkOverCounter = talkOverCounter;
        }


        /// <summary>
        /// Requires something to say, an overlap between the player's sprite collider and the
        /// interaction area, and a player facing toward the NPC.
        /// </summary>
        public bool CanInteract(Player player)
        {
            if (script == null && text == null) return false;

            Rectangle interactBounds = Collider.WorldBounds;
            // The 14×14 collider grows by 2 on every side to 18×18, so the player only needs to
            // come within 2 pixels.
            interactBounds.Inflate(2, 2);

            if (talkOverCounter)
            {
                // Rectangle height grows downward, so the area reaches one extra tile below the
                // NPC, where a player standing across a counter would be.
                interactBounds.Height += Maps.MapConstants.TileSize;
            }

            if (!interactBounds.Intersects(player.SpriteCollider.WorldBounds)) return false;

            // The direction points from player to NPC; for an NPC at (100,50) and a player at
            // (90,52), diff is (10,-2), X dominates, and the player must face Right. Ties go to
            // the vertical axis.
            Vector2 diff = Position - player.Position;
            Direction direction = Direction.Left;

            if (Math.Abs(diff.X) > Math.Abs(diff.Y))
            {
                direction = diff.X > 0 ? Direction.Right : Direction.Left;
            }
            else
            {
                direction = diff.Y > 0 ? Direction.Down : Direction.Up;
            }

            if (direction != player.Facing) return false;

            return true;
        }

        /// <summary>
        /// Draws the same area CanInteract tests; the two calculations are separate, so a change to
        /// one has to be copied to the other.
        /// </summary>
        public override void DebugDraw(IDrawer drawer, Camera camera)
        {
            Rectangle interactBounds = Collider.WorldBounds;
            interactBounds.Inflate(2, 2);

            if (talkOverCounter)
            {
                interactBounds.Height += Maps.MapConstants.TileSize;
            }

            Rectangle bounds = interactBounds.Translate((-camera.Position).ToPoint());
            drawer.FillRectangle(bounds, Color.Teal.ColorWithAlpha(0.5f));
        }

        /// <summary>
        /// Remembers the current facing so the completion callback can turn the NPC back when the
        /// script or text ends; a script takes priority over text.
        /// </summary>
        public void Interact()
        {
            Direction oldFacing = facing;
            FacePlayer();

            if (script != null)
            {
                // The callback sets the field rather than the property; the next Update call picks
                // the matching animation from the field.
                ScriptLayer.Instance.RunScript(script, () => { facing = oldFacing; });
            }
            else if (text != null)
            {
                ScriptLayer.Instance.DisplayText(text, () => { facing = oldFacing; });
            }
        }

        public override void OnStart()
        {
            player = Player.Instance;

            base.OnStart();
        }

        /// <summary>
        /// Freezes the sprite: animations with more than one frame leave the fourth frame's source
        /// rectangle showing, and the animation is then cleared so nothing advances.
        /// </summary>
        public void StopAnimating()
        {
            if (sprite.CurrentAnimation != null)
            {
                if (sprite.CurrentAnimation.Frames.Length > 1)
                {
                    sprite.SourceRect = sprite.CurrentAnimation.Frames[3].SourceRect;
                }

                sprite.SetAnimation(null);
            }
        }

        /// <summary>
        /// Outside scripts, the pose is rebuilt from facing every frame, so any direct change to
        /// the field shows up on the next frame.
        /// </summary>
        public override void Update()
        {
            if (IsAnimatingInScript)
            {
                base.Update();
                return;
            }

            if (watchPlayer)
            {
                FacePlayer();
            }

            switch (facing)
            {
                case Direction.Down:
                    sprite.SetAnimation("down");
                    break;

                case Direction.Up:
                    sprite.SetAnimation("up");
                    break;

                case Direction.Right:
                    sprite.SetAnimation("right");
                    break;

                case Direction.Left:
                    sprite.SetAnimation("left");
                    break;
            }

            StopAnimating();

            base.Update();
        }

        /// <summary>
        /// When the NPC's sweep runs into the player, the player is pushed one unit in the same
        /// direction using its own sweep mask, and the NPC reports no collision against the player.
        /// </summary>
        protected override bool OnSweepCollideX(Collider collider, int sign)
        {
            if (collider.Entity == Player.Instance)
            {
                Player.Instance.Sweep(new Vector2(sign, 0), Player.SweepMask);
                return false;
            }

            return base.OnSweepCollideX(collider, sign);
        }

        protected override bool OnSweepCollideY(Collider collider, int sign)
        {
            if (collider.Entity == Player.Instance)
            {
                Player.Instance.Sweep(new Vector2(0, sign), Player.SweepMask);
                return false;
            }

            return base.OnSweepCollideY(collider, sign);
        }

        /// <summary>
        /// The vector runs from NPC to player, the reverse of CanInteract, so the NPC turns toward
        /// the player. Ties, including a zero distance, resolve vertically, and zero gives Up.
        /// </summary>
        private void FacePlayer()
        {
            Vector2 diff = player.Position - Position;

            if (Math.Abs(diff.X) > Math.Abs(diff.Y))
            {
                this.Facing = diff.X > 0 ? Direction.Right : Direction.Left;
            }
            else
            {
                this.Facing = diff.Y > 0 ? Direction.Down : Direction.Up;
            }
        }
    }
}
