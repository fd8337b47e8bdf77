/*
 * Runs a trigger puzzle: named triggers must arrive in a set order for a success trigger to be
 * sent. Any trigger from the sequence arriving out of turn sends the failure trigger and restarts
 * the count. Progress is kept in the map state as the X value of this entity's stored position, so
 * it survives reloads. On success the entity either removes itself for good or starts counting
 * again.
 */
using Microsoft.Xna.Framework;
using Shipwreck.State;
using Shipwreck.Utility;
using Shipwreck.Audio;

namespace Shipwreck.Entities
{
    class OrderedTriggerSequencer : Entity
    {
        private readonly bool removeOnSuccess;
        /// <summary>
        /// Up to four steps; an empty entry marks the end of a shorter sequence.
        /// </summary>
        private readonly string[] triggers = new string[4];
        private readonly string successTriggerSent, failureTriggerSent;

        private int nextTriggerRequired;

        [MapConstructor]
        public OrderedTriggerSequencer(string id, Rectangle bounds,
                                       string trigger1,
                                       string trigger2,
                                       [Optional("")] string trigger3,
                                       [Optional("")] string trigger4,
                                       string successTriggerSent,
                                       string failureTriggerSent,
                                       [Optional(true)] bool removeOnSuccess)
        {
            this.Name = id;
            this.Position = bounds.Center.ToVector2();
            triggers[0] = trigger1;
            triggers[1] = trigger2;
            triggers[2] = trigger3;
            triggers[3] = trigger4;
            this.successTriggerSent = successTriggerSent;
            this.failureTriggerSent = failureTriggerSent;
            this.removeOnSuccess = removeOnSuccess;

            // Restores saved progress, read as the X component of the stored position for this id;
            // with no stored position the default gives zero, which is the first step.
            nextTriggerRequired = (int)GameStateManager.CurrentState.MapState.GetEntityPosition(id, Vector2.Zero).X;
        }


        public override void OnMessageReceived(Entity sender, int messageId, object messageData)
        {
            if (messageId == Messages.Trigger)
            {
                string triggerReceived = (string)messageData;

                // With triggers "a", "b", "" the sequence goes: "a" moves to step 1, "b" moves to
                // step 2, step 2 is empty, so success is sent.
                if (triggerReceived == triggers[nextTriggerRequired])
                {
                    nextTriggerRequired++;
                    // Progress is saved after every correct step, not only at the end.
                    GameStateManager.CurrentState.MapState.SetEntityPosition(Name, new Vector2(nextTriggerRequired, 0));

                    // The length check comes first so a full four-step sequence never reads past
                    // the array.
                    if (nextTriggerRequired == triggers.Length || string.IsNullOrEmpty(triggers[nextTriggerRequired]))
                    {
                        SendMessage(Messages.Trigger, successTriggerSent);

                        if (removeOnSuccess)
                        {
                            // Records the removal in the map state, so the sequencer is not
                            // recreated when the map loads again.
                            GameStateManager.CurrentState.MapState.EntityRemoved(Name);
                            this.World.Remove(this);
                        }
                        else
                        {
                            this.nextTriggerRequired = 0;
                            GameStateManager.CurrentState.MapState.SetEntityPosition(Name, new Vector2(0, 0));
                        }
                    }
                }
                else
                {
                    // Only triggers that belong to the sequence count as mistakes, and so does one
                    // repeated out of turn, like "a" when "b" is expected; unrelated triggers are
                    // ignored.
                    for (int i = 0; i < triggers.Length; ++i)
                    {
                        if (!string.IsNullOrEmpty(triggers[i]) && triggers[i] == triggerReceived)
                        {
                            SendMessage(Messages.Trigger, failureTriggerSent);
                            this.nextTriggerRequired = 0;
                            GameStateManager.CurrentState.MapState.SetEntityPosition(Name, new Vector2(0, 0));
                            break;
                        }
                    }
                }
            }
        }
    }
}
