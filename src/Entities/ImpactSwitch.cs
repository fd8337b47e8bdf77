/*
 * A switch with two states, placed from map data. Damage or a matching trigger string flips it,
 * swapping its sprite between two 16x16 frames of the "impact_switch" texture and, if asked,
 * saving the state in the map state. A flip caused by damage or by triggerToggle first sends a
 * trigger message that depends on the state being entered. A flip caused by
 * triggerToggleVisualOnly sends nothing. The constructor reads any stored state after applying
 * initialState, so a saved state wins over the map value.
 */
namespace Shipwreck.Entities
{
    using Graphics;
    using Microsoft.Xna.Framework;
    using Physics;
    using State;
    using Utility;

    internal class ImpactSwitch : Entity
    {
        /// <summary>
        /// True means state 2, which is drawn with frame index 1 of stateSourceRects.
        /// </summary>
        private bool on;
        private readonly Sprite sprite;

        private readonly string state1TriggerSent;
        private readonly string state2TriggerSent;

        /// <summary>
        /// Two frames side by side: index 0 sits at the texture's source origin and index 1 sits 16
        /// pixels to its right.
        /// </summary>
        private readonly Rectangle[] stateSourceRects;
        private readonly bool storeState;

        private readonly string triggerToggle;
        private readonly string triggerToggleVisualOnly;

        [MapConstructor]
        public ImpactSwitch(
            string id,
            Rectangle bounds,
            [Optional(1)]
            int initialState,
            [Optional("")]
            string state1TriggerSent,
            [Optional("")]
            string state2TriggerSent,
            [Optional("")]
            string triggerToggle,
            [Optional("")]
            string triggerToggleVisualOnly,
            [Optional(false)]
            bool storeState)
        {
            this.Name = id;
            this.Position = bounds.Center.ToVector2();
            this.Mask = (int)Masks.ImpactSwitch;
            this.storeState = storeState;
            this.state1TriggerSent = state1TriggerSent;
            this.state2TriggerSent = state2TriggerSent;
            this.triggerToggle = triggerToggle;
            this.triggerToggleVisualOnly = triggerToggleVisualOnly;

            AtlasTexture texture = TextureDB.GetTexture("impact_switch");
            this.sprite = new Sprite(texture.Texture) { Origin = new Point(8, 8) };
            this.Graphic = this.sprite;

            this.stateSourceRects = new[]
                {
                    new Rectangle(texture.SourceRectangle.X, texture.SourceRectangle.Y, 16, 16),
                    new Rectangle(texture.SourceRectangle.X + 16, texture.SourceRectangle.Y, 16, 16)
                };

            // The second collider is offset from Position and spans x -5..4 and y -5..6, so it
            // reaches one pixel lower than it does wide.
            this.Collider = new ColliderList(new SpriteCollider(this.sprite), new RectangleCollider(new Rectangle(-5, -5, 10, 12)));

            // Only initialState 2 starts the switch on; the default 1, and any other value, start
            // it off.
            this.on = initialState == 2;
            if (storeState)
            {
                // The current value is passed as the fallback, so it is used when nothing has been
                // stored under this Name.
                this.on = GameStateManager.CurrentState.MapState.GetEntityState(this.Name, this.on);
            }

            this.sprite.SourceRect = this.stateSourceRects[this.on ? 1 : 0];
        }

        public override void OnMessageReceived(Entity sender, int messageId, object messageData)
        {
            if (messageId == Messages.Damage)
            {
                this.ToggleState();
            }
            else if (messageId == Messages.Trigger && sender != this)
            {
                // Triggers sent by this switch itself are skipped above. If both trigger names are
                // equal, the visual-only check runs first and wins, so no message is sent.
                if (!string.IsNullOrEmpty(this.triggerToggleVisualOnly)
                    && (string)messageData == this.triggerToggleVisualOnly)
                {
                    this.ToggleState(sendMessages: false);
                }
                else if (!string.IsNullOrEmpty(this.triggerToggle) && (string)messageData == this.triggerToggle)
                {
                    this.ToggleState();
                }
            }
        }

        public void ToggleState()
        {
            this.ToggleState(true);
        }

        /// <summary>
        /// The message is chosen before the flip and names the state being entered: on going to off
        /// (state 1) sends state1TriggerSent, and off going to on (state 2) sends
        /// state2TriggerSent. Empty names send nothing.
        /// </summary>
        public void ToggleState(bool sendMessages)
        {
            if (sendMessages)
            {
                if (this.on)
                {
                    if (!string.IsNullOrEmpty(this.state1TriggerSent))
                    {
                        this.SendMessage(Messages.Trigger, this.state1TriggerSent);
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(this.state2TriggerSent))
                    {
                        this.SendMessage(Messages.Trigger, this.state2TriggerSent);
                    }
                }
            }

            this.on = !this.on;
            this.sprite.SourceRect = this.stateSourceRects[this.on ? 1 : 0];

            // The state is saved after every toggle, including the visual-only ones.
            if (this.storeState)
            {
                GameStateManager.CurrentState.MapState.SetEntityState(this.Name, this.on);
            }
        }
    }
}
