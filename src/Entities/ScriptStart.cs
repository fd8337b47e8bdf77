/*
 * Plays a script or sequence when a matching trigger message arrives, or on the first Update when
 * playOnStart is set. A named script is looked up in ScriptDB, and otherwise a sequence is built
 * from the sequence string. With oneTime, the entity leaves the world after playing, and
 * storeState also records its removal in map state.
 */
using Microsoft.Xna.Framework;
using Shipwreck.Layers;
using Shipwreck.Script;
using Shipwreck.State;
using Shipwreck.Utility;

#nullable enable


namespace Shipwreck.Entities
{
    class ScriptStart : Entity
    {
        readonly bool oneTime;
        readonly string script;
        readonly string sequence;
        readonly bool storeState;
        readonly string trigger;
        bool playOnStart;

        [MapConstructor]
        public ScriptStart(string id, Rectangle bounds, [Optional("")] string script, [Optional("")] string sequence, [Optional("")] string trigger, [Optional(false)] bool playOnStart, [Optional(true)] bool oneTime, [Optional(true)] bool storeState)
        {
            Name = id;
            Position = bounds.Center.ToVector2();
            this.script = script;
            this.sequence = sequence;
            this.trigger = trigger;
            this.playOnStart = playOnStart;
            this.oneTime = oneTime;
            this.storeState = storeState;
        }

        public override void OnMessageReceived(Entity sender, int messageId, object? messageData)
        {
            // With an empty trigger, every message is ignored, and messages are never passed to
            // the base class here.
            if (string.IsNullOrEmpty(trigger))
            {
                return;
            }

            if (messageId != Messages.Trigger)
            {
                return;
            }

            if ((string?)messageData == trigger)
            {
                Play();
            }
        }

        public void Play()
        {
            // script takes priority, and sequence is used only when script is empty.
            if (!string.IsNullOrEmpty(script))
            {
                ScriptLayer.Instance.RunScript(ScriptDB.GetScript(script));
            }
            else
            {
                ScriptLayer.Instance.RunSequence(ScriptLayer.CreateScriptSequence(sequence));
            }

            if (oneTime)
            {
                World!.Remove(this);

                if (storeState)
                {
                    GameStateManager.CurrentState.MapState.EntityRemoved(Name!);
                }
            }
        }

        public override void Update()
        {
            if (playOnStart)
            {
                Play();
                // The flag is cleared after the first play, so playOnStart causes only one play.
                playOnStart = false;
            }
        }
    }
}
