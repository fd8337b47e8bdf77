/*
 * Drives a multi-part boss enemy whose body is ten sprites placed by per-part offsets from one
 * shared Position, each with its own collider so hit areas follow the pose. A player_enter trigger
 * message moves it out of the idle state into the assemble state. From there a string-keyed state
 * machine loops through wandering, rock throwing and hand smashing, and each attack state animates
 * the parts with Vector2Tweens between the static offset tables below. Only pickaxe hits lower
 * health, with a 60-frame flickering cooldown after each hit. Death, from pickaxe damage or from
 * the DeathByPaper flag, records the removal in the saved map state, saves, and removes the entity
 * after a poof sequence.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Microsoft.Xna.Framework;

using Shipwreck.Physics;
using Shipwreck.Script;
using Shipwreck.Script.Sequences;
using Shipwreck.Graphics;
using Shipwreck.State;
using Shipwreck.Layers;
using Shipwreck.Audio;
using Shipwreck.Utility;

using Random = Shipwreck.Utility.Random;
using Shipwreck.Entities.EntityItems;
using Microsoft.Xna.Framework.Graphics;

namespace Shipwreck.Entities
{
    /// <summary>
    /// The sprites, colliders and states are all built in the constructor, and Update ticks the
    /// state machine each frame unless a paper death is pending.
    /// </summary>
    class BossRockMan : Entity
    {
        #region Vector2 Constants

        /// <summary>
        /// Assembled pose: offsets from Position for each part once the boss is built, and the rest
        /// pose that wander bobs around and that the attack states return to.
        /// </summary>
        static readonly Vector2 assembledBodyOffset = Vector2.Zero;
        static readonly Vector2 assembledHeadOffset = new Vector2(0, -18);
        /// <summary>
        /// Each arm array is ordered shoulder to hand: indices 0 and 1 are rock pieces and index 2
        /// is the hand sprite.
        /// </summary>
        static readonly Vector2[] assembledLeftArmOffsets = new Vector2[]
        {
            new Vector2(-15, -5),
            new Vector2(-17, -1),
            new Vector2(-15, 3)
        };
        static readonly Vector2 assembledLeftFootOffset = new Vector2(-10, 16);
        static readonly Vector2[] assembledRightArmOffsets = new Vector2[]
        {
            new Vector2(15, -5),
            new Vector2(17, -1),
            new Vector2(15, 3)
        };
        static readonly Vector2 assembledRightFootOffset = new Vector2(10, 16);
        /// <summary>
        /// Clap pose: the arm pieces swing inward toward the body center, so the x magnitudes
        /// shrink from 15/17/15 to 14/11/6 while y stays the same.
        /// </summary>
        static readonly Vector2[] clapLeftArmOffsets = new Vector2[]
        {
            new Vector2(-14, -5),
            new Vector2(-11, -1),
            new Vector2(-6, 3)
        };
        static readonly Vector2[] clapRightArmOffsets = new Vector2[]
        {
            new Vector2(14, -5),
            new Vector2(12, -1),
            new Vector2(6, 3)
        };

        /// <summary>
        /// Smash-down pose: body and head drop 5 pixels and the arms drop 7 pixels from the
        /// assembled pose. The feet keep their offsets.
        /// </summary>
        static readonly Vector2 smashDownBodyOffset = new Vector2(0, 5);
        static readonly Vector2 smashDownHeadOffset = new Vector2(0, -13);
        static readonly Vector2[] smashDownLeftArmOffsets = new Vector2[]
        {
            new Vector2(-15, 2),
            new Vector2(-17, 6),
            new Vector2(-15, 10)
        };
        static readonly Vector2[] smashDownRightArmOffsets = new Vector2[]
        {
            new Vector2(15, 2),
            new Vector2(17, 6),
            new Vector2(15, 10)
        };
        /// <summary>
        /// Raised pose for the smash wind-up: the vertical order of the arm flips, so the hand ends
        /// highest at y -14 instead of lowest at +3.
        /// </summary>
        static readonly Vector2[] smashUpLeftArmOffsets = new Vector2[]
        {
            new Vector2(-15, -6),
            new Vector2(-17, -10),
            new Vector2(-15, -14)
        };
        static readonly Vector2[] smashUpRightArmOffsets = new Vector2[]
        {
            new Vector2(15, -6),
            new Vector2(17, -10),
            new Vector2(15, -14)
        };

        /// <summary>
        /// Thrown-back pose for one arm during the throw sequence. The values match the clap
        /// tables.
        /// </summary>
        static readonly Vector2[] throwBackLeftArmOffsets = new Vector2[]
        {
            new Vector2(-14, -5),
            new Vector2(-11, -1),
            new Vector2(-6, 3)
        };
        static readonly Vector2[] throwBackRightArmOffsets = new Vector2[]
        {
            new Vector2(14, -5),
            new Vector2(12, -1),
            new Vector2(6, 3)
        };

        #endregion

        /// <summary>
        /// The boss is placed at the center of the map-supplied bounds, and its parts start at
        /// scattered offsets that Assemble later tweens into the assembled pose.
        /// </summary>
        [MapConstructor]
        public BossRockMan(string id, Rectangle bounds)
        {
            Name = id;
            Position = bounds.Center.ToVector2();

            Mask = (int)(Masks.Enemy | Masks.Boss);

            // Movement box centered on the spawn point, 48 pixels either side horizontally and 16
            // vertically. Example: a spawn center of (200,100) gives x 152..248 and y 84..116. It
            // is readonly, so it stays at the spawn area even as the boss moves.
            wanderBounds = new Rectangle((int)Position.X - 24 * 2, (int)Position.Y - 16, 24 * 2 * 2, 32);

            #region Init Sprites

            AtlasTexture bodyTexture = TextureDB.GetTexture("boss_rockman_body");
            AtlasTexture headTexture = TextureDB.GetTexture("boss_rockman_head");
            AtlasTexture rockTexture = TextureDB.GetTexture("boss_rockman_piece");
            AtlasTexture leftFootTexture = TextureDB.GetTexture("boss_rockman_leftfoot");
            AtlasTexture rightFootTexture = TextureDB.GetTexture("boss_rockman_rightfoot");
            AtlasTexture leftHandTexture = TextureDB.GetTexture("boss_rockman_lefthand");
            AtlasTexture rightHandTexture = TextureDB.GetTexture("boss_rockman_righthand");

            // Every part sprite uses its atlas region's center as its origin, so an Offset places
            // the center of that part relative to Position.
            body = new Sprite(bodyTexture.Texture)
            {
                Origin = new Point(bodyTexture.SourceRectangle.Width / 2, bodyTexture.SourceRectangle.Height / 2),
                SourceRect = bodyTexture.SourceRectangle,
                Offset = new Vector2(0, 5)
            };

            head = new Sprite(headTexture.Texture)
            {
                Origin = new Point(headTexture.SourceRectangle.Width / 2, headTexture.SourceRectangle.Height / 2),
                SourceRect = headTexture.SourceRectangle,
                Offset = new Vector2(-8, 5)
            };

            leftFoot = new Sprite(leftFootTexture.Texture)
            {
                Origin = new Point(leftFootTexture.SourceRectangle.Width / 2, leftFootTexture.SourceRectangle.Height / 2),
                SourceRect = leftFootTexture.SourceRectangle,
                Offset = new Vector2(-3, 16)
            };

            rightFoot = new Sprite(rightFootTexture.Texture)
            {
                Origin = new Point(rightFootTexture.SourceRectangle.Width / 2, rightFootTexture.SourceRectangle.Height / 2),
                SourceRect = rightFootTexture.SourceRectangle,
                Offset = new Vector2(7, 16)
            };

            leftArm[0] = new Sprite(rockTexture.Texture)
            {
                Origin = new Point(rockTexture.SourceRectangle.Width / 2, rockTexture.SourceRectangle.Height / 2),
                SourceRect = rockTexture.SourceRectangle,
                Offset = new Vector2(-10, 10)
            };
            
            leftArm[1] = new Sprite(rockTexture.Texture)
            {
                Origin = new Point(rockTexture.SourceRectangle.Width / 2, rockTexture.SourceRectangle.Height / 2),
                SourceRect = rockTexture.SourceRectangle,
                Offset = new Vector2(-12, 13)
            };

            leftArm[2] = new Sprite(leftHandTexture.Texture)
            {
                Origin = new Point(leftHandTexture.SourceRectangle.Width / 2, leftHandTexture.SourceRectangle.Height / 2),
                SourceRect = leftHandTexture.SourceRectangle,
                Offset = new Vector2(-9, 17)
            };

            rightArm[0] = new Sprite(rockTexture.Texture)
            {
                Origin = new Point(rockTexture.SourceRectangle.Width / 2, rockTexture.SourceRectangle.Height / 2),
                SourceRect = rockTexture.SourceRectangle,
                Offset = new Vector2(15, 13)
            };

            rightArm[1] = new Sprite(rockTexture.Texture)
            {
                Origin = new Point(rockTexture.SourceRectangle.Width / 2, rockTexture.SourceRectangle.Height / 2),
                SourceRect = rockTexture.SourceRectangle,
                Offset = new Vector2(9, 16)
            };

            rightArm[2] = new Sprite(rightHandTexture.Texture)
            {
                Origin = new Point(rightHandTexture.SourceRectangle.Width / 2, rightHandTexture.SourceRectangle.Height / 2),
                SourceRect = rightHandTexture.SourceRectangle,
                Offset = new Vector2(9, 20)
            };

            // Draw order within the list runs body, head, feet, left arm, right arm, so later
            // entries draw over earlier ones.
            Graphic = new GraphicList(body, head, 
                leftFoot, rightFoot, 
                leftArm[0], leftArm[1], leftArm[2],
                rightArm[0], rightArm[1], rightArm[2]);
            #endregion

            // One SpriteCollider per part, in the same order as the graphics. Because each one
            // wraps a sprite, moving a part's Offset also moves its hit area.
            Collider = new ColliderList(
                new SpriteCollider(body), new SpriteCollider(head),
                new SpriteCollider(leftFoot), new SpriteCollider(rightFoot),
                new SpriteCollider(leftArm[0]), new SpriteCollider(leftArm[1]), new SpriteCollider(leftArm[2]),
                new SpriteCollider(rightArm[0]), new SpriteCollider(rightArm[1]), new SpriteCollider(rightArm[2]));

            #region Init State Machine

            // Owner must be set before any state runs, because every state reads Owner's sprites
            // and Position in OnEnter and OnUpdate.
            stateMachine.Owner = this;

            stateMachine.AddState("idle", new Idle());
            stateMachine.AddState("assemble", new Assemble());
            stateMachine.AddState("wander", new Wander());
            stateMachine.AddState("pre-throw", new PrepareToThrowRocks());
            stateMachine.AddState("throw", new ThrowRocks());
            stateMachine.AddState("pre-smash", new PrepareToSmashHands());
            stateMachine.AddState("smash", new SmashHands());
            stateMachine.AddState("post-smash", new AfterSmashHands());

            // Starts inert: Idle has no behavior, so nothing moves until the trigger message
            // arrives.
            stateMachine.ChangeState("idle");

            #endregion
        }

        /// <summary>
        /// Besides the base debug drawing, this shades the wander box. The box is shifted by the
        /// negative camera position, which turns world coordinates into screen coordinates.
        /// </summary>
        public override void DebugDraw(IDrawer drawer, Camera camera)
        {
            base.DebugDraw(drawer, camera);

            drawer.FillRectangle(wanderBounds.Translate((-camera.Position).ToPoint()), Color.CadetBlue.ColorWithAlpha(0.25f));
        }
        
        /// <summary>
        /// Handles three cases. The first player_enter trigger starts assembly. Pickaxe hits deal
        /// damage when no cooldown is active. Sword hits deal no damage and knock the attacker
        /// back. Nothing else has any effect, and nothing at all happens before assembly or after
        /// health reaches 0.
        /// </summary>
        public override void OnMessageReceived(Entity sender, int messageId, object messageData)
        {
            // The isBuilt check makes assembly happen once, even if the trigger fires again.
            if (messageId == Messages.Trigger && (string)messageData == "player_enter" && !isBuilt)
            {
                stateMachine.ChangeState("assemble");

                isBuilt = true;
            }
            else if (isBuilt && messageId == Messages.Damage && health > 0)
            {
                var data = (DamageData)messageData;

                if (data.Weapon is Pickaxe)
                {
                    // Pickaxe hits during the 60-frame cooldown are dropped entirely, with no
                    // sound and no damage.
                    if (damageCooldown == 0)
                    {
                        health -= data.DamageAmount;

                        Sfx.Play("damage");

                        if (health <= 0)
                        {
                            #region Death

                            // Clamps overkill, so a hit for 3 at health 2 leaves 0 rather than -1.
                            // The Update contact check and this method's own guard both rely on
                            // health not being positive.
                            health = 0;

                            // Switching to the empty Idle state stops all attack and movement
                            // logic while the poof plays.
                            stateMachine.ChangeState("idle");

                            // The removal is recorded in the map state and saved right away, so
                            // the defeat is part of the saved state.
                            GameStateManager.CurrentState.MapState.EntityRemoved(Name);
                            GameStateManager.SaveCurrentState();

                            // The entity stays in the world until the poof sequence runs its
                            // callback. Only then is it removed, which also lets the Shadow notice
                            // and remove itself.
                            ScriptLayer.Instance.RunSequence(new BossPoofSequence(Collider.WorldBounds, 15, () =>
                                {
                                    World.Remove(this);
                                }));

                            #endregion
                        }
                        else
                        {
                            // 60 frames of invulnerability. Update counts this down and uses it to
                            // flicker the sprites.
                            damageCooldown = 60;

                            if (stateMachine.CurrentStateName == "idle")
                            {
                                stateMachine.ChangeState("pre-smash");
                            }
                        }
                    }
                }
                else if (data.Weapon is ISword)
                {
                    // Swords bounce off. The sender is treated as the Player and gets zero-damage
                    // knockback with the stronger knockback flag and no screen shake.
                    Sfx.Play("sword_hit_rock");

                    (sender as Player).OnMessageReceived(this, Messages.Damage, new DamageData()
                    {
                        DamageAmount = 0,
                        Knockback = true,
                        KnockbackPlus = true,
                        SuppressScreenShake = true
                    });
                }
            }
        }

        /// <summary>
        /// The shadow is added here rather than in the constructor, because it needs the boss's
        /// World to add itself to.
        /// </summary>
        public override void OnStart()
        {
            World.Add(new Shadow(this));

            base.OnStart();
        }
        
        /// <summary>
        /// While a paper death is pending, the boss is frozen: no state updates, no cooldown
        /// countdown and no contact damage until the death runs.
        /// </summary>
        public override void Update()
        {
            if (deathByLetter)
            {
                // The death waits for any running script sequence to finish first, because the
                // death itself starts a new sequence on the same ScriptLayer.
                if (!ScriptLayer.Instance.IsRunning)
                {
                    // The flag is cleared before the sequence starts, so later frames return to
                    // the normal branch. There the Idle state and zero health keep the boss inert
                    // until the poof removes it.
                    deathByLetter = false;

                    #region Death
                    
                    Sfx.Play("damage");

                    health = 0;

                    stateMachine.ChangeState("idle");

                    GameStateManager.CurrentState.MapState.EntityRemoved(Name);
                    GameStateManager.SaveCurrentState();

                    ScriptLayer.Instance.RunSequence(new BossPoofSequence(Collider.WorldBounds, 15, ()=>
                    {
                        World.Remove(this);
                    }));

                    #endregion
                }
            }
            else
            {
                stateMachine.Update();

                // Flicker example starting from 60: visibility toggles at 57, 54 and so on down to
                // 3, which is 19 toggles. That odd count leaves the boss hidden, so the zero case
                // has to force it visible again.
                if (damageCooldown > 0)
                {
                    damageCooldown--;

                    if (damageCooldown == 0)
                    {
                        Graphic.IsVisible = true;
                    }
                    else if (damageCooldown % 3 == 0)
                    {
                        Graphic.IsVisible = !Graphic.IsVisible;
                    }
                }

                // Touching any part deals 1 damage with knockback every frame the overlap lasts.
                // Any limit on repeated hits has to come from the player's side.
                if (health > 0)
                {
                    if (Collider.Collide(Collider, Player.Instance.SpriteCollider))
                    {
                        Player.Instance.OnMessageReceived(this, Messages.Damage, new DamageData()
                        {
                            DamageAmount = 1,
                            Knockback = true
                        });
                    }
                }
            }

            base.Update();
        }

        /// <summary>
        /// Only sets a flag; Update runs the actual death on the first frame no script sequence is
        /// running.
        /// </summary>
        internal void DeathByPaper()
        {
            deathByLetter = true;
        }

        /// <summary>
        /// Empty state: used before assembly and after death, so the boss does nothing while in it.
        /// </summary>
        class Idle : State<BossRockMan>
        {

        }
        /// <summary>
        /// Plays once per boss, since it is entered only from the first trigger message. It tweens
        /// all ten parts from their scattered starting offsets into the assembled pose.
        /// </summary>
        class Assemble : State<BossRockMan>
        {
            /// <summary>
            /// Tweens are appended on each entry and never cleared, so they accumulate across
            /// entries.
            /// </summary>
            readonly List<Vector2Tween> tweens = new List<Vector2Tween>();

            public override void OnEnter()
            {
                Sfx.Play("boss_rockman_assemble");

                // The player's animation is stopped and flagged as script-controlled for the
                // length of the assembly, and OnExit clears the flag.
                Player.Instance.StopAnimating();
                Player.Instance.IsAnimatingInScript = true;

                // Each part gets its own random duration between 55 and 75 frames, so the pieces
                // arrive at staggered times rather than all at once.
                tweens.Add(new Vector2Tween(Owner.head.Offset, assembledHeadOffset, Random.Next(55, 75), ScaleFuncs.CubicEaseInOut, Owner.head));
                tweens.Add(new Vector2Tween(Owner.body.Offset, assembledBodyOffset, Random.Next(55, 75), ScaleFuncs.CubicEaseInOut, Owner.body));
                tweens.Add(new Vector2Tween(Owner.leftFoot.Offset, assembledLeftFootOffset, Random.Next(55, 75), ScaleFuncs.CubicEaseInOut, Owner.leftFoot));
                tweens.Add(new Vector2Tween(Owner.rightFoot.Offset, assembledRightFootOffset, Random.Next(55, 75), ScaleFuncs.CubicEaseInOut, Owner.rightFoot));

                for (int i = 0; i < 3; ++i)
                {
                    tweens.Add(new Vector2Tween(Owner.leftArm[i].Offset, assembledLeftArmOffsets[i], Random.Next(55, 75), ScaleFuncs.CubicEaseInOut, Owner.leftArm[i]));
                    tweens.Add(new Vector2Tween(Owner.rightArm[i].Offset, assembledRightArmOffsets[i], Random.Next(55, 75), ScaleFuncs.CubicEaseInOut, Owner.rightArm[i]));
                }

                base.OnEnter();
            }

            public override void OnExit()
            {
                Player.Instance.IsAnimatingInScript = false;
            }

            public override void OnUpdate()
            {
                tweens.ForEach(t => t.Update());

                // Leaves only after every part has finished, so the slowest random duration sets
                // when wandering begins.
                if (tweens.All(t => t.State == TweenState.Stopped))
                {
                    ChangeState("wander");
                }
            }
        }
        /// <summary>
        /// Two-phase wind-up before throwing. First the arms snap back to the assembled pose over
        /// 15 frames. Then they swing inward to the clap pose and back out over 30 frames, and
        /// after that the state changes to throw.
        /// </summary>
        class PrepareToThrowRocks : State<BossRockMan>
        {
            /// <summary>
            /// True during the first phase (returning to the assembled pose) and false during the
            /// second (the clap swing). OnUpdate uses it to choose what to do when every tween has
            /// stopped.
            /// </summary>
            bool resetingOffsets;

            /// <summary>
            /// Six reusable tweens: slot i*2 drives left arm piece i and slot i*2+1 drives right
            /// arm piece i.
            /// </summary>
            readonly List<Vector2Tween> tweens = new List<Vector2Tween>();

            public PrepareToThrowRocks()
            {
                for (int i = 0; i < 6; ++i)
                {
                    tweens.Add(new Vector2Tween());
                }
            }

            public override void OnEnter()
            {
                // The first phase exists because Wander leaves the arms bobbed up to 1 pixel off
                // the table values, and the clap swing should start from the exact assembled pose.
                resetingOffsets = true;

                for (int i = 0; i < 3; ++i)
                {
                    tweens[i * 2].Start(Owner.leftArm[i].Offset, assembledLeftArmOffsets[i], 15, ScaleFuncs.Linear, Owner.leftArm[i]);
                    tweens[i * 2 + 1].Start(Owner.rightArm[i].Offset, assembledRightArmOffsets[i], 15, ScaleFuncs.Linear, Owner.rightArm[i]);
                }
            }

            public override void OnUpdate()
            {
                tweens.ForEach(t => t.Update());

                if (tweens.All(t => t.State == TweenState.Stopped))
                {
                    if (resetingOffsets)
                    {
                        resetingOffsets = false;

                        for (int i = 0; i < 3; ++i)
                        {
                            // OutAndBack brings the scale back to zero at the end, so the arms
                            // reach the clap pose halfway through and end where they started.
                            tweens[i * 2].Start(Owner.leftArm[i].Offset, clapLeftArmOffsets[i], 30, OutAndBack, Owner.leftArm[i]);
                            tweens[i * 2 + 1].Start(Owner.rightArm[i].Offset, clapRightArmOffsets[i], 30, OutAndBack, Owner.rightArm[i]);
                        }
                    }
                    else
                    {
                        ChangeState("throw");
                    }
                }
            }

            /// <summary>
            /// Maps progress 0..1 to an out-and-back scale. Progress 0.25 gives
            /// QuadraticEaseOut(0.5) on the way out, 0.5 gives EaseOut(1), the full clap, and 0.75
            /// gives QuadraticEaseIn(0.5) on the way back. At 1 the scale is EaseIn(0).
            /// </summary>
            static float OutAndBack(float progress)
            {
                if (progress < 0.5f)
                {
                    return ScaleFuncs.QuadraticEaseOut(progress * 2f);
                }
                else
                {
                    return ScaleFuncs.QuadraticEaseIn(1f - (progress - 0.5f) * 2f);
                }
            }
        }
        /// <summary>
        /// Throws six rocks 30 frames apart, alternating arms, then waits for the arm tweens to
        /// settle before going back to wander. The whole state takes about 210 frames.
        /// </summary>
        class ThrowRocks : State<BossRockMan>
        {
            /// <summary>
            /// throws counts down from 6 and its parity picks the throwing arm. throwTime counts
            /// frames until the next throw.
            /// </summary>
            int throws;
            int throwTime;

            readonly List<Vector2Tween> tweens = new List<Vector2Tween>();

            public ThrowRocks()
            {
                for (int i = 0; i < 6; ++i)
                {
                    tweens.Add(new Vector2Tween());
                }
            }

            public override void OnEnter()
            {
                throws = 6;
                throwTime = 30;

                // On entry, the three left-arm pieces are drawn back to the thrown-back pose over
                // 30 frames. That lines up with the first throw, which also comes 30 frames in.
                for (int i = 0; i < 3; ++i)
                {
                    tweens[i].Start(Owner.leftArm[i].Offset, throwBackLeftArmOffsets[i], 30, ScaleFuncs.QuadraticEaseIn, Owner.leftArm[i]);
                }
            }

            public override void OnUpdate()
            {
                tweens.ForEach(t => t.Update());

                if (throws > 0)
                {
                    throwTime--;

                    if (throwTime <= 0)
                    {
                        for (int i = 0; i < 3; ++i)
                        {
                            // At even counts (6, 4, 2) the left arm swings forward to the
                            // assembled pose while the right draws back. At odd counts (5, 3, 1)
                            // the arms do the reverse.
                            if (throws % 2 == 0)
                            {
                                tweens[i * 2].Start(Owner.leftArm[i].Offset, assembledLeftArmOffsets[i], 30, ScaleFuncs.QuadraticEaseIn, Owner.leftArm[i]);
                                tweens[i * 2 + 1].Start(Owner.rightArm[i].Offset, throwBackRightArmOffsets[i], 30, ScaleFuncs.QuadraticEaseIn, Owner.rightArm[i]);
                            }
                            else
                            {
                                tweens[i * 2].Start(Owner.leftArm[i].Offset, throwBackLeftArmOffsets[i], 30, ScaleFuncs.QuadraticEaseIn, Owner.leftArm[i]);
                                tweens[i * 2 + 1].Start(Owner.rightArm[i].Offset, assembledRightArmOffsets[i], 30, ScaleFuncs.QuadraticEaseIn, Owner.rightArm[i]);
                            }
                        }

                        // The rock spawns at the forward-swinging hand. Its offset is read just
                        // after that tween starts, so the rock appears from the drawn-back
                        // position. For example, throw 6 spawns at the left hand.
                        Owner.World.Add(new ThrownRock(Owner.Position + (throws % 2 == 0 ? Owner.leftArm[2].Offset : Owner.rightArm[2].Offset)));

                        throwTime = 30;
                        throws--;
                    }
                }
                else
                {
                    // After the sixth throw, the state waits for the last 30-frame arm tweens to
                    // finish.
                    if (tweens.All(t => t.State == TweenState.Stopped))
                    {
                        ChangeState("wander");
                    }
                }
            }
        }
        /// <summary>
        /// Slow random walk inside wanderBounds with bobbing limbs. It hands off to the throw
        /// wind-up on a timer, and to the smash wind-up at random when the player is close.
        /// </summary>
        class Wander : State<BossRockMan>
        {
            /// <summary>
            /// Largest direction change per pick: pi/8, which is 22.5 degrees either way.
            /// </summary>
            const float turn = MathHelper.PiOver4 / 2;

            Vector2 direction;
            float directionAngle;

            int directionTime;

            /// <summary>
            /// Not reset on entry, and not reset on the smash branch either. After a smash the
            /// count resumes where it stopped, so a throw tends to follow sooner.
            /// </summary>
            int wanderTime;

            public override void OnEnter()
            {
                // A fresh random heading on every entry. PickDirection then perturbs it and sets
                // the first timer.
                directionAngle = Random.NextFloat(0, MathHelper.TwoPi);

                PickDirection();
            }

            public override void OnUpdate()
            {
                // PickDirection sets this to 5..10 frames, so the heading drifts about every few
                // frames and gives a meandering path.
                directionTime--;

                if (directionTime == 0)
                {
                    PickDirection();
                }

                // Speed is 0.1 pixels per frame because direction is a unit vector.
                Owner.Position += direction * 0.1f;

                wanderTime++;

                // The throw comes after 90 frames, or after 70 once health is 4 or less, so a
                // weakened boss throws more often.
                if (wanderTime > ((Owner.health > 4) ? 90 : 70))
                {
                    wanderTime = 0;

                    ChangeState("pre-throw");
                }
                else if (wanderTime > 60 &&
                    Vector2.Distance(Owner.Position + new Vector2(0, 10), Player.Instance.Position) <= 24 * 2 &&
                    Random.Chance())
                {
                    ChangeState("pre-smash");
                }

                // Bob of plus or minus 1 pixel with a period of about 94 frames (2*pi*15). The
                // feet move in opposite phase, and each arm moves opposite to the foot on its
                // side.
                Owner.leftFoot.Offset = assembledLeftFootOffset + new Vector2(0, (float)Math.Sin(wanderTime / 15f));
                Owner.rightFoot.Offset = assembledRightFootOffset + new Vector2(0, (float)Math.Sin(-wanderTime / 15f));

                for (int i = 0; i < 3; ++i)
                {
                    Owner.leftArm[i].Offset = assembledLeftArmOffsets[i] + new Vector2(0, (float)Math.Sin(-wanderTime / 15f));
                    Owner.rightArm[i].Offset = assembledRightArmOffsets[i] + new Vector2(0, (float)Math.Sin(wanderTime / 15f));
                }

                #region Bound

                // On each axis, the boss is clamped to the edge and the heading is reflected only
                // when it is outside and still moving outward. Example: direction (-0.6, 0.8) past
                // the left edge becomes (0.6, 0.8). The angle is recomputed so PickDirection
                // perturbs the reflected heading.
                if (Owner.Position.X < Owner.wanderBounds.Left && direction.X < 0)
                {
                    Owner.Position.X = Owner.wanderBounds.Left;

                    direction.X *= -1;

                    directionAngle = Vector2Ex.Angle(direction);

                    PickDirection();
                }
                else if(Owner.Position.X > Owner.wanderBounds.Right && direction.X > 0)
                {
                    Owner.Position.X = Owner.wanderBounds.Right;

                    direction.X *= -1;

                    directionAngle = Vector2Ex.Angle(direction);

                    PickDirection();
                }

                if (Owner.Position.Y < Owner.wanderBounds.Top && direction.Y < 0)
                {
                    Owner.Position.Y = Owner.wanderBounds.Top;

                    direction.Y *= -1;

                    directionAngle = Vector2Ex.Angle(direction);

                    PickDirection();
                }
                else if (Owner.Position.Y > Owner.wanderBounds.Bottom && direction.Y > 0)
                {
                    Owner.Position.Y = Owner.wanderBounds.Bottom;

                    direction.Y *= -1;

                    directionAngle = Vector2Ex.Angle(direction);

                    PickDirection();
                }

                #endregion

                base.OnUpdate();
            }

            /// <summary>
            /// Adds a random turn in [-pi/8, pi/8], wraps the angle into [-pi, pi], and converts it
            /// back to a unit vector.
            /// </summary>
            void PickDirection()
            {
                directionAngle = MathHelper.WrapAngle(directionAngle + Random.NextFloat(-turn, turn));

                direction = Vector2Ex.FromAngle(directionAngle);

                directionTime = Random.Next(5, 10);
            }
        }
        /// <summary>
        /// Two-phase wind-up before the smash. First a quick 5-frame reset to the assembled arm
        /// pose, then a 45-frame ease-out raise to the smash-up pose, then the state changes to
        /// smash.
        /// </summary>
        class PrepareToSmashHands : State<BossRockMan>
        {
            /// <summary>
            /// Same phase flag and six-tween slot layout as PrepareToThrowRocks.
            /// </summary>
            bool resetingOffsets;

            readonly List<Vector2Tween> tweens = new List<Vector2Tween>();

            public PrepareToSmashHands()
            {
                for (int i = 0; i < 6; ++i)
                {
                    tweens.Add(new Vector2Tween());
                }
            }

            public override void OnEnter()
            {
                resetingOffsets = true;

                for (int i = 0; i < 3; ++i)
                {
                    tweens[i * 2].Start(Owner.leftArm[i].Offset, assembledLeftArmOffsets[i], 5, ScaleFuncs.Linear, Owner.leftArm[i]);
                    tweens[i * 2 + 1].Start(Owner.rightArm[i].Offset, assembledRightArmOffsets[i], 5, ScaleFuncs.Linear, Owner.rightArm[i]);
                }
            }

            public override void OnUpdate()
            {
                tweens.ForEach(t => t.Update());

                if (tweens.All(t => t.State == TweenState.Stopped))
                {
                    if (resetingOffsets)
                    {
                        resetingOffsets = false;

                        for (int i = 0; i < 3; ++i)
                        {
                            // CubicEaseOut makes the raise fast at first and slow near the top, so
                            // the arms seem to hang before the smash.
                            tweens[i * 2].Start(Owner.leftArm[i].Offset, smashUpLeftArmOffsets[i], 45, ScaleFuncs.CubicEaseOut, Owner.leftArm[i]);
                            tweens[i * 2 + 1].Start(Owner.rightArm[i].Offset, smashUpRightArmOffsets[i], 45, ScaleFuncs.CubicEaseOut, Owner.rightArm[i]);
                        }
                    }
                    else
                    {
                        ChangeState("smash");
                    }
                }
            }
        }
        /// <summary>
        /// Brings the body, head and both arms down over 15 frames with CubicEaseIn, so they
        /// accelerate into the ground. On landing it deals area damage and spawns the impact
        /// effect.
        /// </summary>
        class SmashHands : State<BossRockMan>
        {
            /// <summary>
            /// Eight tweens: slot 0 is the body, slot 1 the head, and slots 2+i*2 and 3+i*2 are
            /// left and right arm piece i. The feet are not moved.
            /// </summary>
            readonly List<Vector2Tween> tweens = new List<Vector2Tween>();

            public SmashHands()
            {
                for (int i = 0; i < 8; ++i)
                {
                    tweens.Add(new Vector2Tween());
                }
            }

            public override void OnEnter()
            {
                tweens[0].Start(Owner.body.Offset, smashDownBodyOffset, 15, ScaleFuncs.CubicEaseIn, Owner.body);
                tweens[1].Start(Owner.head.Offset, smashDownHeadOffset, 15, ScaleFuncs.CubicEaseIn, Owner.head);

                for (int i = 0; i < 3; ++i)
                {
                    tweens[2 + i * 2].Start(Owner.leftArm[i].Offset, smashDownLeftArmOffsets[i], 15, ScaleFuncs.CubicEaseIn, Owner.leftArm[i]);
                    tweens[3 + i * 2].Start(Owner.rightArm[i].Offset, smashDownRightArmOffsets[i], 15, ScaleFuncs.CubicEaseIn, Owner.rightArm[i]);
                }
            }

            public override void OnUpdate()
            {
                tweens.ForEach(t => t.Update());

                // Fires once: the same update changes to post-smash, so the damage and effect are
                // not repeated.
                if (tweens.All(t => t.State == TweenState.Stopped))
                {
                    Owner.World.Camera.Shake();

                    // Damage is a radius check of 48 pixels from a point 10 pixels below center,
                    // separate from the part colliders. It hits even when no part touches the
                    // player.
                    if (Vector2.Distance(Owner.Position + new Vector2(0, 10), Player.Instance.Position) <= 24 * 2)
                    {
                        Player.Instance.OnMessageReceived(Owner, Messages.Damage, new DamageData()
                        {
                            DamageAmount = 2,
                            Knockback = true,
                            KnockbackPlus = true,
                            SuppressScreenShake = true
                        });
                    }

                    Owner.World.Add(new SmashImpact(Owner.Position + new Vector2(0, 10)));

                    ChangeState("post-smash");
                }
            }
        }
        /// <summary>
        /// Returns the body, head and arms to the assembled pose over 15 frames, using the same
        /// eight-slot layout as SmashHands, then goes back to wander.
        /// </summary>
        class AfterSmashHands : State<BossRockMan>
        {
            readonly List<Vector2Tween> tweens = new List<Vector2Tween>();

            public AfterSmashHands()
            {
                for (int i = 0; i < 8; ++i)
                {
                    tweens.Add(new Vector2Tween());
                }
            }

            public override void OnEnter()
            {
                tweens[0].Start(Owner.body.Offset, assembledBodyOffset, 15, ScaleFuncs.CubicEaseIn, Owner.body);
                tweens[1].Start(Owner.head.Offset, assembledHeadOffset, 15, ScaleFuncs.CubicEaseIn, Owner.head);

                for (int i = 0; i < 3; ++i)
                {
                    tweens[2 + i * 2].Start(Owner.leftArm[i].Offset, assembledLeftArmOffsets[i], 15, ScaleFuncs.Linear, Owner.leftArm[i]);
                    tweens[3 + i * 2].Start(Owner.rightArm[i].Offset, assembledRightArmOffsets[i], 15, ScaleFuncs.Linear, Owner.rightArm[i]);
                }
            }

            public override void OnUpdate()
            {
                tweens.ForEach(t => t.Update());

                if (tweens.All(t => t.State == TweenState.Stopped))
                {
                    ChangeState("wander");
                }
            }
        }

        /// <summary>
        /// Projectile aimed at the player's position when it spawns. It flies in a straight line at
        /// 1.5 pixels per frame until any sweep collision, then breaks with a poof.
        /// </summary>
        class ThrownRock : Entity
        {
            readonly Vector2 velocity;

            public ThrownRock(Vector2 position)
            {
                Name = "Rock";

                Position = position;

                var rockTexture = TextureDB.GetTexture("boss_rockman_piece");

                Graphic = new Sprite(rockTexture.Texture)
                {
                    Origin = new Point(rockTexture.SourceRectangle.Width / 2, rockTexture.SourceRectangle.Height / 2),
                    SourceRect = rockTexture.SourceRectangle
                };

                // Hit area is the sprite plus a 12x12 box centered on Position, so even a small
                // rock sprite can be hit.
                Collider = new ColliderList(new SpriteCollider(Graphic as Sprite),
                    new RectangleCollider(new Rectangle(-6, -6, 12, 12)));

                // The aim is fixed at spawn and does not home. If the rock spawns exactly on the
                // player's position, the vector is zero, Normalize is skipped and the velocity
                // stays zero.
                velocity = Player.Instance.Position - position;

                if (velocity != Vector2.Zero)
                {
                    velocity.Normalize();
                }
            }

            public override void OnStart()
            {
                base.OnStart();
            }

            public override void Update()
            {
                // The mask lists what stops the rock: the player, tiles, collidable objects,
                // screen and world edges, shields and doors.
                Sweep(velocity * 1.5f, (int)(Masks.Player | Masks.Tiles | Masks.CollidableObject | Masks.ScreenBarrier | Masks.WorldEdge | Masks.Shield | Masks.Door));
            }

            /// <summary>
            /// Collisions on either axis go to the same handler, so a hit on any side is treated
            /// the same.
            /// </summary>
            protected override bool OnSweepCollideX(Collider collider, int sign)
            {
                OnCollided(collider);

                return base.OnSweepCollideX(collider, sign);
            }

            protected override bool OnSweepCollideY(Collider collider, int sign)
            {
                OnCollided(collider);

                return base.OnSweepCollideY(collider, sign);
            }

            /// <summary>
            /// A shield hit knocks the shield's owner back with no damage. A direct player hit
            /// deals 2 damage with knockback. Either way, and for walls too, the rock plays its
            /// break sound, poofs and removes itself.
            /// </summary>
            void OnCollided(Collider collider)
            {
                if (collider.Entity is Shield)
                {
                    (collider.Entity as Shield).Owner.OnMessageReceived(this, Messages.Damage, new DamageData()
                    {
                        DamageAmount = 0,
                        Knockback = true,
                        KnockbackPlus = true,
                        SuppressScreenShake = true
                    });
                }

                if (collider.Entity is Player)
                {
                    collider.Entity.OnMessageReceived(this, Messages.Damage, new DamageData()
                    {
                        DamageAmount = 2,
                        KnockbackPlus = true,
                        Knockback = true
                    });
                }

                Sfx.Play("boss_rockman_throw");

                World.SpawnPoof(Position);

                World.Remove(this);
            }
        }
        /// <summary>
        /// One-shot visual for the smash landing. It draws behind the boss, plays its sound when it
        /// starts, and removes itself when the animation finishes.
        /// </summary>
        class SmashImpact : Entity
        {
            readonly AnimatedSprite sprite;

            public SmashImpact(Vector2 position)
            {
                Name = "Smash Impact";

                Position = position;

                // Draw order -1 places the impact above the shadow (-2) and below entities at
                // higher draw orders.
                DrawOrder = -1;

                var smashTexture = TextureDB.GetTexture("boss_rockman_smash_impact");

                Graphic = sprite = new AnimatedSprite(smashTexture.Texture)
                {
                    SourceRect = smashTexture.SourceRectangle,
                };

                // The animation frames are positioned relative to the atlas region's top-left
                // corner, so they read from the correct part of the shared texture.
                sprite.AddAnimations(TextureDB.GetSpriteAnimations("boss_rockman_smash_impact"),
                    new Point(smashTexture.SourceRectangle.X, smashTexture.SourceRectangle.Y));

                sprite.SetAnimation("default");

                // The origin is set from the first frame after SetAnimation, because
                // CurrentAnimation only exists once an animation is chosen. This centers the
                // effect on the impact point.
                sprite.Origin = new Point(sprite.CurrentAnimation.CurrentFrame.SourceRect.Width / 2, sprite.CurrentAnimation.CurrentFrame.SourceRect.Height / 2);
            }

            public override void OnStart()
            {
                Sfx.Play("boss_rockman_smash");

                base.OnStart();
            }

            public override void Update()
            {
                if (sprite.CurrentAnimation.IsComplete)
                {
                    World.Remove(this);
                }

                base.Update();
            }
        }

        /// <summary>
        /// Ground shadow that stays 18 pixels below the boss center. It has no shadow logic of its
        /// own beyond following, and it removes itself once the boss has left the world.
        /// </summary>
        class Shadow : Entity
        {
            readonly BossRockMan boss;

            public Shadow(BossRockMan boss)
            {
                this.boss = boss;

                DrawOrder = -2;

                Position = boss.Position + new Vector2(0, 18);

                var shadowTexture = TextureDB.GetTexture("boss_rockman_shadow");

                Graphic = new Sprite(shadowTexture.Texture)
                {
                    SourceRect = shadowTexture.SourceRectangle,
                    Origin = new Point(shadowTexture.SourceRectangle.Width / 2, shadowTexture.SourceRectangle.Height / 2) 
                };
            }

            public override void Update()
            {
                // After the boss's poof callback removes it, the boss's World is null, and that is
                // the shadow's signal to remove itself too.
                if (boss.World == null)
                {
                    World.Remove(this);
                }

                Position = boss.Position + new Vector2(0, 18);
            }
        }

        /// <summary>
        /// Fixed at construction around the spawn point. Wander clamps Position to it and DebugDraw
        /// shades it.
        /// </summary>
        readonly Rectangle wanderBounds;

        readonly Sprite body,
            head,
            leftFoot,
            rightFoot;

        /// <summary>
        /// Three parts per arm, ordered shoulder to hand, with index 2 the hand. The offset tables
        /// and the state tween slots index them the same way.
        /// </summary>
        readonly Sprite[] leftArm = new Sprite[3],
            rightArm = new Sprite[3];

        /// <summary>
        /// Takes 14 points of pickaxe damage to defeat. Wander shortens its throw timer once this
        /// is 4 or less.
        /// </summary>
        int health = 14;
        /// <summary>
        /// Frames of invulnerability left. It is set to 60 on a non-fatal pickaxe hit, and Update
        /// counts it down and drives the flicker from it.
        /// </summary>
        int damageCooldown;

        readonly StateMachine<BossRockMan> stateMachine = new StateMachine<BossRockMan>();

        /// <summary>
        /// Set by DeathByPaper and cleared by Update when the deferred death runs.
        /// </summary>
        bool deathByLetter;
        /// <summary>
        /// Set by the first player_enter trigger. It blocks a second assembly and gates all damage
        /// handling.
        /// </summary>
        bool isBuilt;
    }
}
