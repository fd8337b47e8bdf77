/*
 * Retractable floor spikes, shown or hidden by Trigger messages or by direct calls to Show, Hide
 * and Toggle. Only while shown and fully raised is the sprite collider enabled. A colliding entity
 * is then sent a damage message of 2 with knockback. The map constructor can load the starting
 * state from the map state by id, and when storeState is set every Show and Hide writes the new
 * state back. Show with an auto-hide delay lowers the spikes again after that many updates spent
 * fully raised.
 */
using Shipwreck.Graphics;
using Shipwreck.Physics;
using Shipwreck.State;
using Shipwreck.Audio;
using Microsoft.Xna.Framework;
using Shipwreck.Utility;

namespace Shipwreck.Entities
{
    class Spikes : Entity, IAlwaysUpdate
    {
        readonly AnimatedSprite sprite;

        readonly bool storeState;
        readonly string triggerShow;
        readonly string triggerHide;
        readonly string triggerHide2;

        Rectangle bounds;
        bool autoHide;
        bool shown;
        int autoHideDelay;

        public bool Hidden
        {
            // Still false while the hide animation is playing, so it is true only once the spikes
            // have fully retracted.
            get { return !this.shown && this.sprite.CurrentAnimation.IsComplete; }
        }

        public Spikes(Rectangle bounds, bool initialState)
            : base()
        {
            this.DrawOrder = -1;
            this.Mask = (int)(Masks.DamagingHazard | Masks.MovableObjectBarrier);
            this.Position = bounds.Center.ToVector2();
            this.bounds = bounds;

            var atlasTexture = TextureDB.GetTexture("spikes");
            this.sprite = new AnimatedSprite(atlasTexture.Texture);
            this.sprite.AddAnimations(TextureDB.GetSpriteAnimations("spikes"), new Point(atlasTexture.SourceRectangle.X, atlasTexture.SourceRectangle.Y));
            this.sprite.Origin = new Point(8, 8);
            this.Graphic = this.sprite;
            this.Collider = new SpriteCollider(this.sprite) { Entity = this };

            this.shown = initialState;
            // Jumping straight to the final frame shows spikes at load already settled, without
            // playing the animation or the sound.
            this.sprite.SetAnimation(this.shown ? "show" : "hide", AnimationResetOption.ResetAlways);
            this.sprite.CurrentAnimation.Finish();
            this.sprite.UpdateToCurrentAnimationFrame();
        }

        [MapConstructor]
        public Spikes(string id, Rectangle bounds, string triggerShow = "", string triggerHide = "", bool startHidden = true, bool storeState = true, string triggerHide2 = "")
            : this(bounds, storeState ? GameStateManager.CurrentState.MapState.GetEntityState(id, !startHidden) : !startHidden)
        {
            this.Name = id;
            this.triggerShow = triggerShow;
            this.triggerHide = triggerHide;
            this.triggerHide2 = triggerHide2;
            this.storeState = storeState;
        }

        public void Hide()
        {
            this.sprite.EnableAnimation = true;
            this.sprite.SetAnimation("hide", AnimationResetOption.ResetAlways);
            Sfx.Play("spikes");
            this.shown = false;

            if (this.storeState)
            {
                GameStateManager.CurrentState.MapState.SetEntityState(this.Name, false);
            }
        }

        public override void OnMessageReceived(Entity sender, int messageId, object messageData)
        {
            // While shown, only hide triggers and collisions are handled. While hidden, only the
            // show trigger is.
            if (this.shown)
            {
                // triggerHide2 is checked only when triggerHide is non-empty.
                if (messageId == Messages.Trigger && !string.IsNullOrEmpty(this.triggerHide))
                {
                    if ((string)messageData == this.triggerHide || (string)messageData == this.triggerHide2)
                    {
                        this.Hide();
                        return;
                    }
                }
                else if (messageId == Messages.Collided)
                {
                    // The player gets a distinct spike-damage message id, and every other entity
                    // gets the generic damage id, both with the same damage data.
                    var damageMessageId = (sender is Player) ? Messages.SpikeDamage : Messages.Damage;
                    sender.OnMessageReceived(this, damageMessageId, new DamageData() { Knockback = true, KnockbackPlus = true, DamageAmount = 2 });
                }
            }
            else if (messageId == Messages.Trigger && !string.IsNullOrEmpty(this.triggerShow) && (string)messageData == this.triggerShow)
            {
                this.Show();
            }
        }

        public void Show()
        {
            this.autoHide = false;
            this.autoHideDelay = 0;
            this.Show(false);
        }

        public void Show(bool delay)
        {
            this.autoHide = false;
            this.autoHideDelay = 0;
            this.sprite.EnableAnimation = true;
            this.sprite.SetAnimation(delay ? "show-delay" : "show", AnimationResetOption.ResetAlways);
            Sfx.Play("spikes");
            this.shown = true;

            if (this.storeState)
            {
                GameStateManager.CurrentState.MapState.SetEntityState(this.Name, true);
            }
        }

        public void Show(bool delay, int autoHideDelay)
        {
            this.Show(delay);
            // A delay of zero or less leaves the spikes up with no auto-hide.
            this.autoHide = autoHideDelay > 0;
            this.autoHideDelay = autoHideDelay;
        }

        public void Toggle()
        {
            if (this.shown)
            {
                this.Hide();
            }
            else
            {
                this.Show();
            }
        }

        public override void Update()
        {
            base.Update();

            // Set every update so the spikes cannot hurt anything while rising or retracting, only
            // after the show animation completes.
            this.Collider.IsEnabled = this.shown && this.sprite.CurrentAnimation.IsComplete;

            // The countdown runs only while the collider is enabled. With Show(true, 60), for
            // example, the 60 updates start after the delayed show animation finishes. Hide then
            // clears autoHide so it fires only once.
            if (this.Collider.IsEnabled && this.autoHide)
            {
                this.autoHideDelay--;
                if (this.autoHideDelay <= 0)
                {
                    this.Hide();
                    this.autoHide = false;
                }
            }
        }
    }
}
