/*
 * A flying ghost boss whose behavior runs through a string-keyed state machine of nested states.
 * All of these states read and write the boss's private fields. The usual loop is: idle, then exit
 * (rise off screen and put the torches out), then ghosts (spawn minions and wait until none
 * remain), then idle, then enter (descend and relight the torches), then a teleport above the
 * player, then repeated arrow volleys with teleports along the room walls, then a teleport back to
 * the start, then sword-attack, and back to idle. States hand off through nextState,
 * teleportDestination, teleportFacing, speedUp and doMidTaunt. PrepareScene must run before the
 * exit state starts, because the states read the torches and the room corners it looks up.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Shipwreck.Audio;
using Shipwreck.Content;
using Shipwreck.Entities.EntityItems;
using Shipwreck.Graphics;
using Shipwreck.Layers;
using Shipwreck.Maps;
using Shipwreck.Physics;
using Shipwreck.Script.Sequences;
using Shipwreck.State;
using Shipwreck.Text;
using Shipwreck.Utility;
using Random = Shipwreck.Utility.Random;

namespace Shipwreck.Entities
{
    /// <summary>
    /// Boss entity that takes damage through messages, hurts the player on contact, and otherwise
    /// drives all movement from its state machine in Update.
    /// </summary>
    internal class BossGhost : Entity, ICanFly, IFacing
    {
        /// <summary>
        /// Fires at entities on the player mask; only AttackWithArrows calls Use.
        /// </summary>
        private readonly Bow<BossGhost> bow;
        /// <summary>
        /// Frames of invulnerability left after a hit; it is set to 60 and counted down in Update,
        /// which blinks the sprite meanwhile.
        /// </summary>
        private int damageCooldown;
        /// <summary>
        /// Set once when a hit takes health from 6 or more to below 6; it cuts the arrow phase
        /// short and is consumed by EnterRoom, which plays the taunt.
        /// </summary>
        private bool doMidTaunt;
        private Direction facing;
        private Torch leftTorch;
        private Torch rightTorch;
        /// <summary>
        /// Name of the state that Idle and Teleport switch to when they finish; each state sets it
        /// before handing off.
        /// </summary>
        private string nextState;
        /// <summary>
        /// Room corners come from map markers in PrepareScene; teleport destinations land on their
        /// X or Y so Teleport can tell which wall was reached.
        /// </summary>
        private Vector2 roomTopLeft;
        private Vector2 roomBottomRight;
        /// <summary>
        /// Set by the taunt and never cleared; it shortens teleports and firing delays and raises
        /// the arrow volley count.
        /// </summary>
        private bool speedUp;
        private readonly AnimatedSprite sprite;
        /// <summary>
        /// Centre of the map bounds; the arrow phase ends by returning here, and EnterRoom stops 16
        /// units below its Y.
        /// </summary>
        private Vector2 startPos;
        private Vector2 teleportDestination;
        /// <summary>
        /// Used only when a teleport ends on none of the four room edges, as with the return to
        /// startPos.
        /// </summary>
        private Direction teleportFacing;

        /// <summary>
        /// Setting a direction picks that walking animation, then StopAnimating freezes it on a
        /// single frame, so the boss shows a still pose facing that way.
        /// </summary>
        public Direction Facing
        {
            get { return facing; }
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

                // Runs even for a direction not matched above; then the current animation, if any,
                // is frozen instead.
                StopAnimating();
            }
        }

        public bool IsFlying
        {
            get { return true; }
        }

        /// <summary>
        /// Starts at 14; the value 6 is the threshold for the mid-fight taunt and for the larger
        /// minion waves.
        /// </summary>
        private int health = 14;
        private readonly StateMachine<BossGhost> stateMachine = new StateMachine<BossGhost>();

        /// <summary>
        /// Position and startPos both take the centre of the placed bounds. The state names
        /// registered here are the strings every ChangeState call uses, so renaming one breaks
        /// those transitions.
        /// </summary>
        [MapConstructor]
        public BossGhost(string id, Rectangle bounds)
        {
            Name = id;
            Position = startPos = bounds.Center.ToVector2();
            Mask = (int)(Masks.Enemy | Masks.Boss);

            AtlasTexture texture = TextureDB.GetTexture("boss_ghost");
            // The sprite is a 16×16 cell at the top-left of the atlas region, centred by the 8,8
            // origin and drawn at 80% alpha.
            sprite = new AnimatedSprite(texture.Texture)
                                   {
                                       SourceRect =
                                           new
                                               Rectangle(
                                               texture.SourceRectangle
                                                   .X,
                                               texture.SourceRectangle
                                                   .Y,
                                               16, 16),
                                       Origin = new Point(8,
                                                          8),
                                       Color =
                                           Color.White.ColorWithAlpha(0.8f)
                                   };
            Graphic = sprite;
            Collider = new SpriteCollider(Graphic as Sprite);
            AnimationHelper.AddStandardHumanAnimations(sprite, texture);
            bow = new Bow<BossGhost>(true)
                      {
                          Owner = this,
                          AttackMask = (int)Masks.Player
                      };

            stateMachine.Owner = this;
            stateMachine.AddState("idle", new Idle());
            stateMachine.AddState("taunt", new Taunt());
            stateMachine.AddState("teleport", new Teleport());
            stateMachine.AddState("exit", new LeaveRoom());
            stateMachine.AddState("enter", new EnterRoom());
            stateMachine.AddState("ghosts", new SpawnGhostMinions());
            stateMachine.AddState("arrow-attack", new AttackWithArrows());
            stateMachine.AddState("sword-attack", new AttackWithSword());

            // Starting with nextState "exit" means that after Idle's 45-frame wait, the first
            // action is leaving the room.
            stateMachine.ChangeState("idle");
            nextState = "exit";
        }

        public override void OnMessageReceived(Entity sender,
                                               int messageId,
                                               object messageData)
        {
            // Hits are ignored during the blink cooldown, after death, and for any message other
            // than damage.
            if (damageCooldown <= 0 && health > 0 && messageId ==
                Messages.Damage)
            {
                DamageData data = (DamageData)messageData;
                // This is taken before subtracting, so only a hit that crosses the threshold sets
                // the taunt. For example, health 7 hit for 2 becomes 5 and sets doMidTaunt, while
                // health 5 hit for 1 does not.
                bool canTaunt = health >= 6;

                health -= data.DamageAmount;
                Sfx.Play("damage");

                // On death, health is clamped to 0 so Update stops running the state machine and
                // contact damage. The defeat is recorded in saved state and the defeat sequence
                // starts.
                if (health <= 0)
                {
                    health = 0;

                    GameStateManager.CurrentState.SetMarker(
                        "defeated_ghost");
                    GameStateManager.CurrentState.MapState.EntityRemoved(
                        Name);
                    GameStateManager.CurrentState.IsStormy = false;
                    GameStateManager.SaveCurrentState();

                    ScriptLayer.Instance.RunSequence(new DefeatedGhost());
                }
                else
                {
                    if (canTaunt && health < 6)
                    {
                        doMidTaunt = true;
                    }

                    // Only a surviving hit starts the cooldown; the killing hit leaves it as it
                    // was.
                    damageCooldown = 60;
                }
            }
        }

        /// <summary>
        /// Picks where the next arrow teleport lands. Half the time, or whenever the player's Y is
        /// within 10 of the left torch's Y, the boss goes to the top or bottom wall at the player's
        /// X. If the player's X is also within 10 of either torch, only the bottom wall is chosen.
        /// Otherwise it goes to the left or right wall at the player's Y. The torches must already
        /// be set by PrepareScene.
        /// </summary>
        public void PickRandomTeleportDestination()
        {
            if (Random.Chance() || Math.Abs(Player.Instance.Position.Y -
                                            leftTorch.Position.Y) < 10)
            {
                teleportDestination.X = Player.Instance.Position.X;

                if (Math.Abs(Player.Instance.Position.X -
                             leftTorch.Position.X) < 10 || Math
                                                               .Abs(Player
                                                                        .Instance
                                                                        .Position
                                                                        .X -
                                                                    rightTorch
                                                                        .Position
                                                                        .X) < 10
                    )
                {
                    teleportDestination.Y = roomBottomRight.Y;
                }
                else
                {
                    teleportDestination.Y = Random.Chance()
                                                ? roomTopLeft.Y
                                                : roomBottomRight.Y;
                }
            }
            else
            {
                teleportDestination.X = Random.Chance()
                                            ? roomTopLeft.X
                                            : roomBottomRight.X;
                teleportDestination.Y = Player.Instance.Position.Y;
            }
        }

        /// <summary>
        /// Caches the two corner markers and both torches by name, then lights the torches with no
        /// timeout. LeaveRoom and EnterRoom later use the NoTimeOut flag to tell whether the
        /// torches were already put out or relit.
        /// </summary>
        public void PrepareScene()
        {
            roomTopLeft =
                GameLayer.Instance.Map.Markers.Find(
                    delegate(MarkerData m)
                    { return m.Id == "boss_room_top_left"; }).Position
                         .ToVector2();
            roomBottomRight =
                GameLayer.Instance.Map.Markers.Find(
                    delegate(MarkerData m)
                    { return m.Id == "boss_room_bottom_right"; }).Position
                         .ToVector2();
            leftTorch = World.FindEntity("boss_torch_left") as Torch;
            rightTorch = World.FindEntity("boss_torch_right") as Torch;

            leftTorch.NoTimeOut = true;
            leftTorch.IsLit = true;
            rightTorch.NoTimeOut = true;
            rightTorch.IsLit = true;
        }

        /// <summary>
        /// The blink toggles visibility whenever the remaining cooldown is a multiple of 3. From 60
        /// the sprite hides at 57, shows at 54, and so on, and it is forced visible at 0.
        /// </summary>
        public override void Update()
        {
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

            if (health > 0)
            {
                // Contact damage of 1 with knockback is skipped while teleporting, so a dash
                // through the player does not hurt.
                if (stateMachine.CurrentStateName != "teleport" &&
                    Collider.Collide(Collider, Player.Instance.SpriteCollider))
                {
                    Player.Instance.OnMessageReceived(this,
                                                      Messages.Damage,
                                                      new DamageData
                                                          {
                                                              DamageAmount
                                                                  =
                                                                  1,
                                                              Knockback
                                                                  =
                                                                  true
                                                          });
                }

                stateMachine.Update();
            }

            base.Update();
        }

        /// <summary>
        /// When the animation has more than one frame, the sprite is left on the source rectangle
        /// of the frame at index 3. Clearing the animation then keeps that image from being
        /// replaced.
        /// </summary>
        private void StopAnimating()
        {
            if (sprite.CurrentAnimation != null)
            {
                if (sprite.CurrentAnimation.Frames.Length > 1)
                {
                    sprite.SourceRect = sprite.CurrentAnimation.Frames[3]
                                              .SourceRect;
                }

                sprite.SetAnimation(null);
            }
        }

        /// <summary>
        /// Hovering pause between actions. It also serves as the reusable delay before whatever
        /// nextState names.
        /// </summary>
        private class Idle : State<BossGhost>
        {
            private int bobTimer;
            private int waitTimer;

            public override void OnEnter()
            {
                bobTimer = 0;
                // 45 frames of waiting, counted only while no script is running.
                waitTimer = 45;
            }

            public override void OnExit()
            {
                // Clears the bob so the next state starts from an unshifted sprite.
                Owner.sprite.Offset = new Vector2(0, 0);
            }

            public override void OnUpdate()
            {
                bobTimer++;
                // Bobs up and down by up to 2 pixels; one full cycle takes 2π × 15, or about 94,
                // frames.
                Owner.sprite.Offset =
                    new Vector2(0,
                                (float)Math.Sin(bobTimer / 15f) * 2);

                // Dialog or sequences pause the countdown, so the boss never moves on while text
                // is showing.
                if (!ScriptLayer.Instance.IsRunning)
                {
                    waitTimer--;

                    if (waitTimer <= 0)
                    {
                        OnTimerComplete();
                    }
                }
            }

            /// <summary>
            /// Taunt overrides this to start the faster arrow phase instead of following nextState.
            /// </summary>
            protected virtual void OnTimerComplete()
            {
                ChangeState(Owner.nextState);
            }
        }

        /// <summary>
        /// Idle variant that shows the taunt text at the bottom of the screen and, once its wait
        /// ends, starts the sped-up fight.
        /// </summary>
        private class Taunt : Idle
        {
            public override void OnEnter()
            {
                ScriptLayer.Instance.DisplayText(
                    TextDB.GetText("ghost_battle_taunt"));
                ScriptLayer.Instance.Display.Location =
                    DialogDisplayLocation.Bottom;

                // The timers start as in idle, and this first update already counts one frame.
                base.OnEnter();
                OnUpdate();
            }

            protected override void OnTimerComplete()
            {
                // From here on, teleports take 10 frames, arrows come faster and volleys are
                // longer. The boss dashes to the top wall above the player and begins firing.
                Owner.speedUp = true;
                Owner.nextState = "arrow-attack";
                Owner.teleportDestination = new Vector2(Player.Instance
                                                              .Position.X,
                                                        Owner.roomTopLeft.Y);
                ChangeState("teleport");
            }
        }

        /// <summary>
        /// Quick dash from the current position to teleportDestination. On arrival the boss faces
        /// into the room from the wall it reached, then switches to nextState.
        /// </summary>
        private class Teleport : State<BossGhost>
        {
            private readonly Vector2Tween tween = new Vector2Tween();
            private int duration;

            public override void OnEnter()
            {
                // Dash length in frames: 14 normally, 10 after the taunt.
                duration = Owner.speedUp ? 10 : 14;

                // The dart sound plays only for moves of 32 units or more, so short hops are
                // silent.
                if (Vector2.Distance(Owner.Position,
                                     Owner.teleportDestination) >= 32)
                {
                    Sfx.Play("boss_ghost_dart");
                }

                tween.Start(Owner.Position, Owner.teleportDestination,
                            duration,
                            ScaleFuncs.QuarticEaseInOut);
            }

            public override void OnUpdate()
            {
                tween.Update();
                Owner.Position = tween.CurrentValue;

                if (tween.State == TweenState.Stopped)
                {
                    // Edges are tested in the order left, top, right, bottom, and the first match
                    // wins. A destination at the top-left corner therefore faces Right. Exact
                    // float equality works because destinations are copied straight from these
                    // corner fields.
                    if (Owner.teleportDestination.X ==
                        Owner.roomTopLeft.X)
                    {
                        Owner.Facing = Direction.Right;
                    }
                    else if (Owner.teleportDestination.Y ==
                             Owner.roomTopLeft.Y)
                    {
                        Owner.Facing = Direction.Down;
                    }
                    else if (
                        Owner.teleportDestination.X ==
                        Owner.roomBottomRight.X)
                    {
                        Owner.Facing = Direction.Left;
                    }
                    else if (
                        Owner.teleportDestination.Y ==
                        Owner.roomBottomRight.Y)
                    {
                        Owner.Facing = Direction.Up;
                    }
                    else
                    {
                        // Not on any wall, as when returning to startPos, so the facing set
                        // beforehand by the state that started the dash is used.
                        Owner.Facing = Owner.teleportFacing;
                    }

                    ChangeState(Owner.nextState);
                }
            }
        }

        /// <summary>
        /// Rises straight up over 60 frames with an ease-in, to 32 units above the camera's top
        /// edge, then starts the minion wave.
        /// </summary>
        private class LeaveRoom : State<BossGhost>
        {
            private readonly Vector2Tween tween = new Vector2Tween();

            public override void OnEnter()
            {
                Sfx.Play("boss_ghost_phase_out");
                tween.Start(Owner.Position, new Vector2(Owner.Position.X,
                                                        Owner.World.Camera
                                                             .GameBounds
                                                             .Top - 32),
                            60,
                            ScaleFuncs.QuadraticEaseIn);
            }

            public override void OnUpdate()
            {
                if (tween.State != TweenState.Stopped)
                {
                    tween.Update();
                    Owner.Position = tween.CurrentValue;

                    // The torches go out once, on the frame the boss passes their height. Clearing
                    // NoTimeOut is what keeps this from repeating on later frames.
                    if (Owner.Position.Y <= Owner.leftTorch.Position.Y &&
                        Owner.leftTorch.NoTimeOut)
                    {
                        Owner.leftTorch.NoTimeOut =
                            Owner.rightTorch.NoTimeOut =
                                false;
                        Owner.leftTorch.IsLit =
                            Owner.rightTorch.IsLit = false;
                    }
                }
                else
                {
                    ChangeState("ghosts");
                }
            }
        }

        /// <summary>
        /// Comes back down from above the camera at the screen's horizontal centre. It then either
        /// taunts or starts the arrow phase.
        /// </summary>
        private class EnterRoom : State<BossGhost>
        {
            private readonly Vector2Tween tween = new Vector2Tween();

            public override void OnEnter()
            {
                Sfx.Play("boss_ghost_phase_in");
                tween.Start(new Vector2(Owner.World.Camera.GameBounds
                                            .Center.X,
                                        Owner.World.Camera.GameBounds.Top -
                                        32),
                            new Vector2(Owner.World.Camera.GameBounds
                                              .Center.X,
                                        Owner.startPos.Y + 16), 60,
                            ScaleFuncs.QuadraticEaseOut);
                // Placed at the start point at once, so the first frame is not drawn at the old
                // off-screen X.
                Owner.Position = tween.StartValue;
            }

            public override void OnUpdate()
            {
                if (tween.State != TweenState.Stopped)
                {
                    tween.Update();
                    Owner.Position = tween.CurrentValue;

                    // Mirror of LeaveRoom: the torches relight once as the boss descends past
                    // their height, and setting NoTimeOut marks that as done.
                    if (Owner.Position.Y >= Owner.leftTorch.Position.Y &&
                        !Owner.leftTorch.NoTimeOut)
                    {
                        Owner.leftTorch.NoTimeOut =
                            Owner.rightTorch.NoTimeOut =
                                true;
                        Owner.leftTorch.IsLit =
                            Owner.rightTorch.IsLit = true;
                    }
                }
                else
                {
                    // A taunt earned during the previous cycle plays here, and Taunt then starts
                    // the arrow phase itself.
                    if (Owner.doMidTaunt)
                    {
                        Owner.doMidTaunt = false;

                        ChangeState("taunt");
                    }
                    else
                    {
                        Owner.nextState = "arrow-attack";
                        Owner.teleportDestination = new
                            Vector2(Player.Instance.Position.X, Owner
                                                                    .roomTopLeft
                                                                    .Y);
                        ChangeState("teleport");
                    }
                }
            }
        }

        /// <summary>
        /// Each entry fires one volley, then either dashes to a new wall spot and re-enters this
        /// state, or ends the phase. The state object is created once and reused, so counter keeps
        /// its value between entries and between phases.
        /// </summary>
        private class AttackWithArrows : State<BossGhost>
        {
            private int counter;
            private int fireWait;
            private int preFireWait;

            public override void OnEnter()
            {
                preFireWait = Owner.speedUp ? 8 : 10;
                fireWait = Owner.speedUp ? 12 : 15;

                // A fresh count is rolled only when the last phase used it up; otherwise each
                // entry spends one. For example, a roll of 6 gives entries with counters 6, 5 … 0,
                // which is seven volleys. A phase cut short by the taunt leaves its remainder for
                // the next phase.
                if (counter <= 0)
                {
                    counter = Owner.speedUp
                                  ? Random.Next(7, 11)
                                  : Random.Next(6, 9);
                }
                else
                {
                    counter--;
                }
            }

            public override void OnUpdate()
            {
                // The bow fires on the update where preFireWait reaches 0. It then waits fireWait
                // more updates, so one volley takes 10 + 15 = 25 frames normally and 8 + 12 = 20
                // frames when sped up.
                if (preFireWait > 0)
                {
                    preFireWait--;

                    if (preFireWait == 0)
                    {
                        Owner.bow.Use();
                    }
                }
                else
                {
                    fireWait--;

                    if (fireWait <= 0)
                    {
                        // Ending the phase sends the boss back to startPos facing down. A pending
                        // taunt ends it early, so the taunt can play after the next re-entry.
                        if (counter <= 0 || Owner.doMidTaunt)
                        {
                            Owner.teleportFacing = Direction.Down;
                            Owner.nextState = "sword-attack";
                            Owner.teleportDestination = Owner.startPos;
                            ChangeState("teleport");
                        }
                        else
                        {
                            // PickRandomTeleportDestination sets only the destination; Teleport's
                            // edge checks then set the facing.
                            Owner.PickRandomTeleportDestination();
                            Owner.nextState = "arrow-attack";
                            ChangeState("teleport");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Does no attack itself: it sets up the next exit and idles, so the boss hovers at its
        /// start for 45 frames and then leaves the room again.
        /// </summary>
        private class AttackWithSword : State<BossGhost>
        {
            public override void OnEnter()
            {
                Owner.nextState = "exit";
                ChangeState("idle");
            }
        }

        /// <summary>
        /// Spawns a wave of minions from random screen edges, one every 25 frames, then waits until
        /// none remain before idling with "enter" queued.
        /// </summary>
        private class SpawnGhostMinions : State<BossGhost>
        {
            private readonly List<Entity> queryEntities =
                new List<Entity>();

            private int spawnCount;
            private int spawnTimer;

            public override void OnEnter()
            {
                // Starting at 0 means the first minion appears on the first update.
                spawnTimer = 0;
                // Below 6 health, the wave is drawn from a higher range.
                spawnCount = Owner.health < 6
                                 ? Random.Next(12, 15)
                                 : Random.Next(10, 13);
            }

            public override void OnUpdate()
            {
                if (spawnCount > 0)
                {
                    spawnTimer--;

                    if (spawnTimer <= 0)
                    {
                        spawnCount--;
                        spawnTimer = 25;

                        // The direction is the way the minion travels. Each one starts 7 units
                        // beyond the opposite camera edge, at a random point along the room's
                        // span, so it crosses the room.
                        Direction dir =
                            (Direction)Random.Next(0, 4);
                        Vector2 position = new Vector2();

                        switch (dir)
                        {
                            case Direction.Down:
                                position =
                                    new
                                        Vector2(Random.NextFloat(Owner
                                                                     .roomTopLeft
                                                                     .X,
                                                                 Owner
                                                                     .roomBottomRight
                                                                     .X),
                                                (Owner.World
                                                           .Camera.GameBounds
                                                           .Top -
                                                 7));
                                break;
                            case Direction.Up:
                                position =
                                    new
                                        Vector2(Random.NextFloat(Owner
                                                                     .roomTopLeft
                                                                     .X,
                                                                 Owner
                                                                     .roomBottomRight
                                                                     .X),
                                                (Owner.World
                                                           .Camera.GameBounds
                                                           .Bottom + 7));
                                break;
                            case Direction.Right:
                                position =
                                    new
                                        Vector2((Owner.World.Camera
                                                     .GameBounds.Left -
                                                 7),
                                                Random
                                                    .NextFloat(Owner
                                                                   .roomTopLeft
                                                                   .Y,
                                                               Owner
                                                                   .roomBottomRight
                                                                   .Y));
                                break;
                            case Direction.Left:
                                position =
                                    new
                                        Vector2((Owner.World.Camera
                                                     .GameBounds.Right +
                                                 7),
                                                Random
                                                    .NextFloat(Owner
                                                                   .roomTopLeft
                                                                   .Y,
                                                               Owner
                                                                   .roomBottomRight
                                                                   .Y));
                                break;
                        }

                        // Minions are independent entities; this state only counts them
                        // afterwards.
                        Owner.World.Add(new GhostMinion(position, dir));
                    }
                }
                else
                {
                    // The list is reused each frame and must be cleared first, because
                    // FindEntities fills it with the current minions.
                    queryEntities.Clear();
                    Owner.World.FindEntities(typeof (GhostMinion),
                                             queryEntities);

                    // The boss returns only once every minion has left the screen or been removed
                    // otherwise.
                    if (queryEntities.Count == 0)
                    {
                        Owner.nextState = "enter";
                        ChangeState("idle");
                    }
                }
            }
        }

        /// <summary>
        /// Minion that drifts across the screen in one direction while swaying sideways. It removes
        /// itself once past the far camera edge, drops nothing and cannot be stunned.
        /// </summary>
        private class GhostMinion : Mob, ICanFly
        {
            private readonly Direction direction;
            private readonly AnimatedSprite sprite;
            private Vector2 startPos;
            private int waveTime;

            public GhostMinion(Vector2 position, Direction direction)
                : base(position, DropItem.None)
            {
                Position = position;
                Name = "GhostMinion";
                Mask = (int)Masks.Enemy;
                // Draw order 10 sets where the minions are drawn in the layering.
                DrawOrder = 10;
                this.direction = direction;
                startPos = position;

                AtlasTexture texture =
                    TextureDB.GetTexture("ghost");
                sprite =
                    new
                        AnimatedSprite(texture.Texture)
                    {
                        Origin = new Point(8, 8),
                        SourceRect = texture.SourceRectangle
                    };
                sprite.AddAnimations(
                    TextureDB.GetSpriteAnimations("ghost"),
                    new Point(texture.SourceRectangle.X,
                              texture.SourceRectangle.Y));
                sprite.SetAnimation("move");
                Graphic = sprite;

                // A collider list holding just the sprite's collider.
                ColliderList colliders = new ColliderList();
                Collider = colliders;
                colliders.Add(
                    new
                        SpriteCollider(Graphic as AnimatedSprite));

                itemDropHeight = 10;
            }

            public override bool CanBeStunned
            {
                get { return false; }
            }

            /// <summary>
            /// The minion moves 0.5 units per frame and sways by up to 2 units across its path via
            /// sin(waveTime / 10). Up and Left use the negated sway. Removal is 8 units past the
            /// far edge, one more than the 7-unit spawn margin. For example, a 160-unit-tall view
            /// takes (160 + 15) / 0.5 = 350 frames to cross.
            /// </summary>
            protected override void OnMobUpdate()
            {
                waveTime++;
                Vector2 lastPosition = Position;
                float dist = (float)Math.Sin(waveTime / 10.0f) * 2;

                switch (direction)
                {
                    case Direction.Down:
                        Position.X = startPos.X + dist;
                        Position.Y += 0.5f;

                        if (Position.Y >
                            World.Camera.GameBounds.Bottom + 8)
                        {
                            World.Remove(this);
                        }
                        break;
                    case Direction.Up:
                        Position.X = startPos.X - dist;
                        Position.Y -= 0.5f;

                        if (Position.Y <
                            World.Camera.GameBounds.Top - 8)
                        {
                            World.Remove(this);
                        }
                        break;
                    case Direction.Right:
                        // The sprite is mirrored only for leftward travel, so it faces the way it
                        // moves.
                        sprite.Mirror = Mirror.None;
                        Position.X += 0.5f;
                        Position.Y = startPos.Y + dist;

                        if (Position.X >
                            World.Camera.GameBounds.Right + 8)
                        {
                            World.Remove(this);
                        }
                        break;
                    case Direction.Left:
                        sprite.Mirror = Mirror.Horizontal;
                        Position.X -= 0.5f;
                        Position.Y = startPos.Y - dist;

                        if (Position.X <
                            World.Camera.GameBounds.Left - 8)
                        {
                            World.Remove(this);
                        }
                        break;
                }

                // Called after moving, with the previous position, so collision bookkeeping
                // follows the new position.
                World.UpdateCollisionList(this, lastPosition);
            }
        }
    }
}
