/*
 * Runs a boss made of a body sprite, two claws and chains of arm segments, all steered by a state
 * machine. The constructor builds the graphics and colliders, registers the states and starts in
 * "move". Each Update counts down the hit-flash, damages the player on contact, lets the current
 * state move the boss or its claw offsets, then lays the arm segments out between each shoulder
 * and claw. Damage arrives through OnMessageReceived, either directly or forwarded by the nested
 * WeakSpot entity. At zero health the boss enters "death", records its removal, saves, and removes
 * itself and the weak spot once the poof sequence ends.
 */
using Microsoft.Xna.Framework;
using Shipwreck.Audio;
using Shipwreck.Graphics;
using Shipwreck.Layers;
using Shipwreck.Physics;
using Shipwreck.Script.Sequences;
using Shipwreck.State;
using Shipwreck.Utility;
using System;
using System.Collections.Generic;
using Random = Shipwreck.Utility.Random;

namespace Shipwreck.Entities {
    class BossCrab : Entity {
        /// <summary>
        /// Resting claw offsets relative to Position. The "right" claw sits at negative X, and the
        /// left values mirror the right ones by negating X.
        /// </summary>
        static readonly Vector2 rightArmEnd = new Vector2(-20, 12);
        static readonly Vector2 leftArmEnd = new Vector2(-rightArmEnd.X, rightArmEnd.Y);
        static readonly Vector2 rightArmStart = new Vector2(-15, 3);
        static readonly Vector2 leftArmStart = new Vector2(-rightArmStart.X, rightArmStart.Y);
        /// <summary>
        /// Number of segments in each arm, used by both the construction loops and UpdateArms.
        /// </summary>
        const int armCount = 4;

        AnimatedSprite body, rightClaw, leftClaw;
        SpriteCollider bodyCollider;
        Vector2 startingPosition;

        Sprite[] leftArmPieces = new Sprite[armCount], rightArmPieces = new Sprite[armCount];
        StateMachine<BossCrab> stateMachine = new StateMachine<BossCrab>();
        WeakSpot weakSpot;

        /// <summary>
        /// Each accepted Damage message subtracts its DamageAmount from this.
        /// </summary>
        int health = 8;
        /// <summary>
        /// Frames of invulnerability left. It is set to 60 after a hit that does not kill, and
        /// attacks and further damage wait until it reaches zero.
        /// </summary>
        int damageCooldown;

        [MapConstructor]
        public BossCrab(string id, Rectangle bounds) {
            Name = id;
            // The boss is placed 5 units less in Y than the bounds centre. startingPosition is the
            // fixed anchor that MoveAround oscillates around.
            Position = startingPosition = bounds.Center.ToVector2() - new Vector2(0, 5);
            // The weak spot is only created here; OnStart adds it to the world.
            weakSpot = new WeakSpot(this);

            AtlasTexture body = TextureDB.GetTexture("behemoth_crab(body)"), claw = TextureDB.GetTexture("behemoth_crab(claw)"), arm = TextureDB.GetTexture("behemoth_crab(arm)");
            GraphicList graphics = new GraphicList();
            Graphic = graphics;

            for (int i = 0; i < armCount; i++) {
                rightArmPieces[i] = new Sprite(arm.Texture) { Origin = new Point(arm.SourceRectangle.Width / 2, arm.SourceRectangle.Height / 2), SourceRect = arm.SourceRectangle, Mirror = Mirror.Horizontal };
                graphics.Add(rightArmPieces[i]);
                leftArmPieces[i] = new Sprite(arm.Texture) { Origin = new Point(arm.SourceRectangle.Width / 2, arm.SourceRectangle.Height / 2), SourceRect = arm.SourceRectangle };
                graphics.Add(leftArmPieces[i]);
            }

            this.body = new AnimatedSprite(body.Texture) { Origin = new Point(body.SourceRectangle.Width / 6, body.SourceRectangle.Height / 2) };
            this.body.AddAnimations(TextureDB.GetSpriteAnimations("behemoth_crab(body)"), new Point(body.SourceRectangle.X, body.SourceRectangle.Y));
            this.body.SetAnimation("idle");
            graphics.Add(this.body);

            rightClaw = new AnimatedSprite(claw.Texture) { Origin = new Point(claw.SourceRectangle.Width / 4 + 3, 0), Offset = rightArmEnd, Mirror = Mirror.Horizontal };
            rightClaw.AddAnimations(TextureDB.GetSpriteAnimations("behemoth_crab(claw)"), new Point(claw.SourceRectangle.X, claw.SourceRectangle.Y));
            rightClaw.SetAnimation("close");
            graphics.Add(rightClaw);
            leftClaw = new AnimatedSprite(claw.Texture) { Origin = new Point(claw.SourceRectangle.Width / 4 - 3, 0), Offset = leftArmEnd };
            leftClaw.AddAnimations(TextureDB.GetSpriteAnimations("behemoth_crab(claw)"), new Point(claw.SourceRectangle.X, claw.SourceRectangle.Y));
            leftClaw.SetAnimation("close");
            graphics.Add(leftClaw);

            // Places the arm segments once, using the claw offsets set above, so they are already
            // positioned before the first Update.
            UpdateArms();

            stateMachine.Owner = this;
            stateMachine.AddState("move", new MoveAround());
            stateMachine.AddState("prepare-right", new ClawPrepare(true));
            stateMachine.AddState("prepare-left", new ClawPrepare(false));
            stateMachine.AddState("attack-right", new ClawAttack(true));
            stateMachine.AddState("attack-left", new ClawAttack(false));
            stateMachine.AddState("retract", new ClawRetract());
            stateMachine.AddState("death", new Death());
            stateMachine.ChangeState("move");

            ColliderList colliders = new ColliderList();
            Collider = colliders;
            // The body collider is kept in a field because the death sequence uses its
            // WorldBounds.
            colliders.Add(bodyCollider = new SpriteCollider(this.body));
            colliders.Add(new SpriteCollider(leftClaw));
            colliders.Add(new SpriteCollider(rightClaw));

            for (int i = 0; i < armCount; i++) {
                colliders.Add(new SpriteCollider(rightArmPieces[i]));
                colliders.Add(new SpriteCollider(leftArmPieces[i]));
            }
        }

        public override void OnMessageReceived(Entity sender, int messageId, object messageData) {
            // Hits are ignored while the cooldown runs or after death, and this also covers hits
            // forwarded by the weak spot.
            if (damageCooldown <= 0 && health > 0 && messageId == Messages.Damage) {
                // The cast requires every Damage message to carry a DamageData.
                DamageData damageData = (DamageData)messageData;
                health -= damageData.DamageAmount;
                Sfx.Play("damage");

                if (health <= 0) {
                    // Clamping to zero keeps the health > 0 checks false, which stops contact
                    // damage and further hits.
                    health = 0;
                    stateMachine.ChangeState("death");
                    // Removal is recorded and saved right away, but both entities leave the world
                    // only in the sequence callback.
                    GameStateManager.CurrentState.MapState.EntityRemoved(Name);
                    GameStateManager.SaveCurrentState();
                    ScriptLayer.Instance.RunSequence(new BossPoofSequence(bodyCollider.WorldBounds, 15, () => {
                        World.Remove(weakSpot);
                        World.Remove(this);
                    }));
                } else {
                    // With 60 frames, Update toggles visibility at 57, 54, … 3, which is 19 flips,
                    // and forces the sprite visible at 0.
                    damageCooldown = 60;

                    // A hit during an attack cuts it short. ClawAttack.OnExit then closes the claw
                    // and plays its sound before the retract.
                    if (stateMachine.CurrentStateName.Contains("attack")) {
                        stateMachine.ChangeState("retract");
                    }
                }
            }
        }

        public override void OnStart() {
            World.Add(weakSpot);
            base.OnStart();
        }

        public override void Update() {
            // Decrement damage cooldown and flash.
            if (damageCooldown > 0) {
                // Visibility is forced on when the counter hits zero, so the flash never ends with
                // the sprite hidden.
                damageCooldown--;
                if (damageCooldown == 0) {
                    Graphic.IsVisible = true;
                } else if (damageCooldown % 3 == 0) {
                    Graphic.IsVisible = !Graphic.IsVisible;
                }
            }

            // Check player collision.
            if (health > 0 && Collider.Collide(Collider, Player.Instance.SpriteCollider)) {
                // The collider list covers the body, both claws and every arm segment, so touching
                // any of them deals 1 damage with knockback.
                Player.Instance.OnMessageReceived(this, Messages.Damage, new DamageData() { DamageAmount = 1, Knockback = true } );
            }

            // States run before UpdateArms so the segments follow any claw offsets changed this
            // frame.
            stateMachine.Update();
            UpdateArms();

            base.Update();
        }
        private void UpdateArms() {
            for (int i = 0; i < armCount; i++) {
                // The fraction (i + 2) / 5 gives 0.4, 0.6, 0.8 and 1.0. The last segment sits
                // exactly on the claw, and none sits at the shoulder itself.
                rightArmPieces[i].Offset = Vector2.Lerp(rightArmStart, rightClaw.Offset, (i + 2) / (float)(armCount + 1));
                leftArmPieces[i].Offset = Vector2.Lerp(leftArmStart, leftClaw.Offset, (i + 2) / (float)(armCount + 1));
            }
        }

        /// <summary>
        /// A separate entity with the Boss mask and a 20×8 box spanning X -10..10 and Y 6..14. It
        /// copies the parent's position every update and passes every message on to the parent.
        /// </summary>
        class WeakSpot : Entity {
            Entity parent;

            public WeakSpot(Entity parent) {
                Name = "Boss Crab Weak Spot";
                Mask = (int)Masks.Boss;
                this.parent = parent;
                Collider = new RectangleCollider(new Rectangle(-10, 6, 20, 8));
                Position = parent.Position;
            }

            public override void OnMessageReceived(Entity sender, int messageId, object messageData) {
                parent.OnMessageReceived(sender, messageId, messageData);
            }

            public override void Update() {
                Position = parent.Position;
                base.Update();
            }
        }

        /// <summary>
        /// moveFrames is never reset, so the oscillation resumes from its phase after each attack.
        /// The boss only moves in this state, so its position does not jump on re-entry.
        /// </summary>
        class MoveAround : State<BossCrab> {
            int attackTimer;
            int moveFrames;

            public override void OnEnter() {
                Owner.rightClaw.SetAnimation("close");
                Owner.leftClaw.SetAnimation("close");
                Owner.body.SetAnimation("shuffle");
                // The first attack check comes 60 to 90 frames after entering.
                attackTimer = Random.Next(60, 90);
            }

            public override void OnExit() {
                Owner.body.SetAnimation("idle");
                base.OnExit();
            }

            public override void OnUpdate() {
                moveFrames++;

                // Move around a bit.
                float theta = moveFrames / 130f;
                // theta grows by 1/130 per frame. X swings ±20 and Y swings ±5 at 0.8 times the
                // rate, both around startingPosition.
                Owner.Position.X = (float)Math.Sin(theta) * 20 + Owner.startingPosition.X;
                Owner.Position.Y = (float)Math.Sin(theta * 0.8f) * 5 + Owner.startingPosition.Y;

                // Move arms around a bit.
                Owner.rightClaw.Offset.Y = rightArmEnd.Y + (float)Math.Sin(theta * 8);
                // Both claws bob ±1 unit at eight times the body's rate.
                Owner.leftClaw.Offset.Y = leftArmEnd.Y + (float)Math.Sin(theta * 8);

                // Tick down attack timer before we're ready.
                attackTimer--;
                // Attacks also wait for the damage cooldown to run out.
                if (attackTimer <= 0 && Owner.damageCooldown <= 0) {
                    // The reach test works in claw-offset space, the same way ClawAttack computes
                    // its target. When the player's X equals the boss's, the right claw is tried
                    // first.
                    if (Player.Instance.Position.X <= Owner.Position.X && Vector2.Distance(Player.Instance.Position - Owner.Position - ClawAttack.attackOffset, rightArmEnd) <= ClawAttack.maxReach) {
                        ChangeState("prepare-right");    
                    } else if (Player.Instance.Position.X >= Owner.Position.X && Vector2.Distance(Player.Instance.Position - Owner.Position - ClawAttack.attackOffset, leftArmEnd) <= ClawAttack.maxReach) {
                        ChangeState("prepare-left");
                    } else {
                        // When the player is out of reach of both claws, the boss checks again
                        // after 20 to 40 frames.
                        attackTimer = Random.Next(20, 40);
                    }
                }
            }
        }

        /// <summary>
        /// Opens one claw and raises its offset by 0.25 per frame for 14 frames (3.5 units), then
        /// switches to the matching attack.
        /// </summary>
        class ClawPrepare : State<BossCrab> {
            const int duration = 15;
            readonly bool rightClaw;
            AnimatedSprite claw;
            int timer;

            public ClawPrepare(bool rightClaw) {
                this.rightClaw = rightClaw;
            }

            public override void OnEnter() {
                timer = duration;
                claw = rightClaw ? Owner.rightClaw : Owner.leftClaw;
                claw.SetAnimation("open");
            }

            public override void OnUpdate() {
                timer--;
                if (timer <= 0) {
                    ChangeState(rightClaw ? "attack-right" : "attack-left");
                } else {
                    claw.Offset.Y -= 0.25f;
                }

                base.OnUpdate();
            }
        }

        class ClawAttack : State<BossCrab> {
            /// <summary>
            /// These are public because MoveAround uses them for the same reach test.
            /// </summary>
            public const float maxReach = 28;
            public readonly static Vector2 attackOffset = new Vector2(0, 15);
            const int attackLength = 20;
            readonly bool rightClaw;
            AnimatedSprite claw;
            Vector2 startPosition, targetPosition;
            int timer;

            public ClawAttack(bool rightClaw) {
                this.rightClaw = rightClaw;
            }

            public override void OnEnter() {
                claw = rightClaw ? Owner.rightClaw : Owner.leftClaw;
                claw.SetAnimation("open");
                startPosition = claw.Offset;
                // The target is the player's position relative to the boss, shifted 15 less in Y.
                targetPosition = Player.Instance.Position - Owner.Position - attackOffset;
                Vector2 defaultPosition = rightClaw ? rightArmEnd : leftArmEnd;

                // Cap targetPosition to the max reach.
                if (Vector2.Distance(defaultPosition, targetPosition) > maxReach) {
                    targetPosition = defaultPosition + (targetPosition - defaultPosition).NormalizedCopy() * maxReach;
                }

                timer = 0;
            }

            /// <summary>
            /// This runs whether the attack ends by timeout or by a damage-triggered retract.
            /// </summary>
            public override void OnExit() {
                claw.SetAnimation("close");
                Sfx.Play("bosscrab_claw_close");
            }

            public override void OnUpdate() {
                timer++;

                // Frames 1 to 19 lerp up to 0.95 of the way to the target. On frame 20 the state
                // switches to retract from there, so the claw never quite reaches the target.
                if (timer < attackLength) {
                    claw.Offset = Vector2.Lerp(startPosition, targetPosition, timer / (float)attackLength);
                } else if (timer == attackLength) {
                    ChangeState("retract");
                }
            }
        }

        /// <summary>
        /// Both claws are pulled back, since either one may be out. They move linearly over 14
        /// frames, then snap to rest on the 15th and the boss returns to "move".
        /// </summary>
        class ClawRetract : State<BossCrab> {
            const int retractLength = 15;
            Vector2 rightStart, leftStart;
            int timer;

            public override void OnEnter() {
                rightStart = Owner.rightClaw.Offset;
                leftStart = Owner.leftClaw.Offset;
                timer = 0;
            }

            public override void OnUpdate() {
                timer++;

                if (timer < retractLength) {
                    Owner.rightClaw.Offset = Vector2.Lerp(rightStart, rightArmEnd, timer / (float)retractLength);
                    Owner.leftClaw.Offset = Vector2.Lerp(leftStart, leftArmEnd, timer / (float)retractLength);
                } else {
                    Owner.rightClaw.Offset = rightArmEnd;
                    Owner.leftClaw.Offset = leftArmEnd;
                    ChangeState("move");
                }
            }
        }

        /// <summary>
        /// An empty state. Once entered, no state moves the boss or its claws, while Update still
        /// runs the flash countdown and UpdateArms.
        /// </summary>
        class Death : State<BossCrab> {
        }
    }
}
