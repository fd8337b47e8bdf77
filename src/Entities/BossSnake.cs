/*
 * Drives a snake boss made of a head entity and eight body-segment entities, run by a state
 * machine that loops: slither, prepare-strike, one or more do-strikes/strike rounds, then slither
 * again. While slithering, Update moves the head clockwise around a map region and records the
 * head's pose each frame into a breadcrumb trail. The segments replay that trail at fixed delays.
 * During strikes the trail is frozen and Strike lays the segments out along a straight line
 * instead. Segments forward their messages to the head, so hitting any part uses the same health
 * pool, damage cooldown and death sequence.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Shipwreck.Audio;
using Shipwreck.Content;
using Shipwreck.Graphics;
using Shipwreck.Layers;
using Shipwreck.Physics;
using Shipwreck.Script.Sequences;
using Shipwreck.State;
using Shipwreck.Utility;
using Random = Shipwreck.Utility.Random;

namespace Shipwreck.Entities;

internal class BossSnake : Entity
{
    /// <summary>
    /// One recorded head pose; the trail keeps the newest pose in slot 0 and older poses in higher
    /// slots.
    /// </summary>
    private struct BreadCrumb
    {
        public Vector2 Position;

        public float Rotation;
    }

    /// <summary>
    /// Holds the snake still for WaitTime frames before a strike sequence. Clearing move stops
    /// Update from applying movement, and the slither sound is stopped only when the wait ends.
    /// </summary>
    private class PrepareToStrike : State<BossSnake>
    {
        private const int WaitTime = 60;

        private int timer;

        public override void OnEnter()
        {
            timer = 0;
            Owner.move = false;
        }

        public override void OnUpdate()
        {
            timer++;
            if (timer >= WaitTime)
            {
                Owner.StopMoveSound();
                ChangeState("do-strikes");
            }
        }
    }

    /// <summary>
    /// Aims the head between strikes and tracks how many strikes are left. strikeCount keeps its
    /// value across entries: 0 means a new sequence, a positive value means strikes remain, and -1
    /// means the last strike has already run.
    /// </summary>
    private class DoStrikes : State<BossSnake>
    {
        private const int PauseDuration = 20;

        private int strikeCount;

        private int timer;

        public override void OnEnter()
        {
            // Freezes the breadcrumb trail so Strike can place the segments itself.
            Owner.spaceTail = false;
            if (strikeCount == 0)
            {
                // Starts a new sequence with a random strike count from Random.Next(1, 3).
                strikeCount = Random.Next(1, 3);
            }
            else if (strikeCount == -1)
            {
                // A value of -1 means the final strike just returned here, so the count is reset
                // and the snake slithers again. Trace with a count of 2: enter (2), strike (1),
                // enter, strike (0 becomes -1), enter, then slither, giving exactly two strikes.
                strikeCount = 0;
                ChangeState("slither");
            }
            timer = 0;
        }

        public override void OnUpdate()
        {
            // Snaps the head to the nearest quarter turn toward the player. Subtracting one
            // quarter turn before rounding lines the angle up with Update's rotation convention,
            // where Down is 0 and Right is -PiOver2.
            Owner.head.Rotation = (float)Math.Round(Vector2Ex.Angle(Player.Instance.Position - Owner.Position) / MathHelper.PiOver2 - 1f) * MathHelper.PiOver2;
            timer++;
            if (timer >= PauseDuration)
            {
                timer = 0;
                strikeCount--;
                // Count 0 would start a fresh sequence on the next entry, so the last strike is
                // marked with -1 instead.
                if (strikeCount == 0)
                {
                    strikeCount = -1;
                }
                ChangeState("strike");
            }
        }
    }

    /// <summary>
    /// Lunges the head toward the player and back, then returns to do-strikes.
    /// </summary>
    private class Strike : State<BossSnake>
    {
        private const int DurationBack = 20;

        private const int DurationOut = 15;

        /// <summary>
        /// Lunge length cap in pixels; a player who is farther away is targeted in the same
        /// direction, but only this far out.
        /// </summary>
        private const float MaxDistance = 56f;

        private readonly Vector2Tween tweenBack = new Vector2Tween();

        private readonly Vector2Tween tweenOut = new Vector2Tween();

        private Vector2 basePosition;

        private float baseRotation;

        private bool headingOut;

        public override void OnEnter()
        {
            Sfx.Play("forgottensands_boss_strike");
            headingOut = true;
            basePosition = Owner.Position;
            baseRotation = Owner.head.Rotation;
            Vector2 target = Player.Instance.Position;
            // Example: with base (0,0) and the player at (100,0), the distance is 100, so the
            // target becomes (56,0).
            if (Vector2.Distance(target, basePosition) > MaxDistance)
            {
                target = basePosition + Vector2Ex.NormalizedCopy(target - basePosition) * MaxDistance;
            }
            // Both tweens are set up now from the same target. Only tweenOut runs until it stops;
            // then tweenBack brings the head home over the longer DurationBack.
            tweenOut.Start(basePosition, target, DurationOut, ScaleFuncs.QuadraticEaseIn);
            tweenBack.Start(target, basePosition, DurationBack, ScaleFuncs.QuadraticEaseOut);
            base.OnEnter();
        }

        public override void OnExit()
        {
            // Restores the rotation DoStrikes aimed before this strike.
            Owner.head.Rotation = baseRotation;
        }

        public override void OnUpdate()
        {
            if (headingOut)
            {
                tweenOut.Update();
                Owner.Position = tweenOut.CurrentValue;
                if (tweenOut.State == TweenState.Stopped)
                {
                    headingOut = false;
                }
            }
            else
            {
                tweenBack.Update();
                Owner.Position = tweenBack.CurrentValue;
                if (tweenBack.State == TweenState.Stopped)
                {
                    ChangeState("do-strikes");
                }
            }
            // Runs after the position update so the segments match this frame's head position.
            AdjustBodyPartSpacing();
        }

        /// <summary>
        /// Spreads the segments evenly along the line from the head back to the strike's start
        /// point. With 8 pieces, piece 0 sits 1/8 of the way back and piece 7 sits exactly at
        /// basePosition.
        /// </summary>
        private void AdjustBodyPartSpacing()
        {
            List<BodySegment> pieces = Owner.bodyPieces;
            int count = pieces.Count;
            for (int i = 0; i < count; i++)
            {
                pieces[i].Position = Vector2.Lerp(Owner.Position, basePosition, (float)(i + 1) / count);
            }
        }
    }

    /// <summary>
    /// Moves the snake clockwise around moveBounds until a random timer starts a strike.
    /// </summary>
    private class Slither : State<BossSnake>
    {
        private Direction direction = Direction.Right;

        private int strikeTimer;

        public override void OnEnter()
        {
            // Turns back on the head movement and trail recording that the strike states turned
            // off.
            Owner.move = true;
            Owner.spaceTail = true;
            // Keeps going in the direction the current movement vector already points.
            direction = Owner.movement.GetDirectionFromVector();
            // The timer is drawn from Random.Next(120, 200). StartMoveSound does nothing if the
            // sound is already playing.
            strikeTimer = Random.Next(120, 200);
            Owner.StartMoveSound();
        }

        public override void OnUpdate()
        {
            strikeTimer--;
            if (strikeTimer <= 0)
            {
                // The rest of this update still runs after the state change, so movement is set
                // once more this frame.
                ChangeState("prepare-strike");
            }
            // Turns at each edge: Right becomes Down at the right edge, Down becomes Left at the
            // bottom, Left becomes Up at the left, and Up becomes Right at the top, giving a
            // clockwise loop.
            switch (direction)
            {
                case Direction.Down:
                    if (Owner.Position.Y >= Owner.moveBounds.Bottom)
                    {
                        direction = Direction.Left;
                    }
                    break;
                case Direction.Up:
                    if (Owner.Position.Y <= Owner.moveBounds.Top)
                    {
                        direction = Direction.Right;
                    }
                    break;
                case Direction.Right:
                    if (Owner.Position.X >= Owner.moveBounds.Right)
                    {
                        direction = Direction.Down;
                    }
                    break;
                case Direction.Left:
                    if (Owner.Position.X <= Owner.moveBounds.Left)
                    {
                        direction = Direction.Up;
                    }
                    break;
            }
            // Update reads this vector to move the head and to pick the head's rotation.
            Owner.movement = direction.ToVector2();
        }
    }

    /// <summary>
    /// A collidable, drawable piece of the tail. It has no movement of its own; the snake positions
    /// it.
    /// </summary>
    private class BodySegment : Entity
    {
        public readonly Sprite Sprite;

        private readonly BossSnake snake;

        public BodySegment(BossSnake snake)
        {
            this.snake = snake;
            Mask = (int)Masks.Boss;
            Position = snake.Position;
            AtlasTexture texture = TextureDB.GetTexture("boss_snake_body");
            Graphic = (Sprite = new Sprite(texture.Texture)
            {
                SourceRect = texture.SourceRectangle,
                Origin = new Point(texture.SourceRectangle.Width / 2, texture.SourceRectangle.Height / 2)
            });
            Collider = new SpriteCollider(Sprite);
        }

        public override void OnMessageReceived(Entity sender, int messageId, object messageData)
        {
            // Forwards damage on the body to the snake, so hitting any segment counts as hitting
            // the boss.
            snake.OnMessageReceived(sender, messageId, messageData);
        }
    }

    private const int bodyPieceCount = 8;

    private const int pieceSpacing = 7;

    /// <summary>
    /// Head pose history with one slot per frame: bodyPieceCount times pieceSpacing gives 56 slots,
    /// enough for the last segment's delay.
    /// </summary>
    private readonly BreadCrumb[] breadCrumbs = new BreadCrumb[bodyPieceCount * pieceSpacing];

    private readonly StateMachine<BossSnake> stateMachine = new StateMachine<BossSnake>();

    private readonly List<BodySegment> bodyPieces = new List<BodySegment>();

    /// <summary>
    /// Holds the head collider plus every segment collider, all checked against the player for
    /// contact damage.
    /// </summary>
    private readonly List<Collider> colliders = new List<Collider>();

    /// <summary>
    /// Frames of invulnerability left after a hit; Update also uses it to make the snake blink.
    /// </summary>
    private int damageCooldown;

    private readonly Sprite head;

    private int health = 10;

    private bool move = true;

    /// <summary>
    /// The area the head circles while slithering; it is set in OnStart.
    /// </summary>
    private Rectangle moveBounds;

    /// <summary>
    /// The slide sound played while slithering; it is null when not playing.
    /// </summary>
    private SoundEffectInstance moveSound;

    private Vector2 movement;

    /// <summary>
    /// When false, the trail is not recorded and the segments stay where the strike states placed
    /// them.
    /// </summary>
    private bool spaceTail = true;

    [MapConstructor]
    public BossSnake(string id, Rectangle bounds)
    {
        Name = id;
        Mask = (int)Masks.Boss;
        Position = bounds.Center.ToVector2();
        AtlasTexture texture = TextureDB.GetTexture("boss_snake_head");
        Sprite headSprite = new Sprite(texture.Texture)
        {
            SourceRect = texture.SourceRectangle,
            Origin = new Point(texture.SourceRectangle.Width / 2, texture.SourceRectangle.Height / 2)
        };
        head = headSprite;
        Graphic = headSprite;
        Collider = new SpriteCollider(headSprite);
        // The head collider goes first in the list, ahead of the segments.
        colliders.Add(Collider);
        for (int i = 0; i < bodyPieceCount; i++)
        {
            BodySegment segment = new BodySegment(this);
            segment.Position = Position;
            bodyPieces.Add(segment);
            colliders.Add(segment.Collider);
            // Each later segment gets a lower DrawOrder than the head and the segments before it.
            bodyPieces[i].DrawOrder = DrawOrder - (i + 1);
        }
        stateMachine.Owner = this;
        stateMachine.AddState("prepare-strike", new PrepareToStrike());
        stateMachine.AddState("do-strikes", new DoStrikes());
        stateMachine.AddState("strike", new Strike());
        stateMachine.AddState("slither", new Slither());
        stateMachine.ChangeState("slither");
    }

    public override void OnMessageReceived(Entity sender, int messageId, object messageData)
    {
        if (messageId != Messages.Damage)
        {
            return;
        }
        DamageData damageData = (DamageData)messageData;
        // Hits during the cooldown or after death are ignored.
        if (damageCooldown <= 0 && health > 0)
        {
            health -= damageData.DamageAmount;
            Sfx.Play("damage");
            if (health <= 0)
            {
                StopMoveSound();
                health = 0;
                // Records the boss as removed in the map state and saves, so it stays gone.
                GameStateManager.CurrentState.MapState.EntityRemoved(Name);
                GameStateManager.SaveCurrentState();
                // The poof covers the head and every segment, using the union of their world
                // bounds.
                Rectangle bounds = Collider.WorldBounds;
                foreach (BodySegment bodyPiece in bodyPieces)
                {
                    bounds = Rectangle.Union(bounds, bodyPiece.Collider.WorldBounds);
                }
                ScriptLayer.Instance.RunSequence(new BossPoofSequence(bounds, 10f, delegate
                {
                    foreach (BodySegment bodyPiece in bodyPieces)
                    {
                        World.Remove(bodyPiece);
                    }
                    World.Remove(this);
                }));
            }
            else
            {
                damageCooldown = 60;
            }
        }
    }

    public override void OnStart()
    {
        // Looks up the region by name and shrinks it by 8 pixels on every side.
        moveBounds = ((MapRegion)World.FindEntity("boss_move_bounds")).Bounds;
        moveBounds.Inflate(-8, -8);
        // Fills the whole trail with the starting pose, so segments begin on the head instead of a
        // default zero pose.
        for (int i = 0; i < breadCrumbs.Length; i++)
        {
            breadCrumbs[i] = new BreadCrumb
            {
                Position = Position,
                Rotation = head.Rotation
            };
        }
        // Segments are added to the world here, next to the head.
        foreach (BodySegment bodyPiece in bodyPieces)
        {
            World.Add(bodyPiece);
        }
        base.OnStart();
    }

    public void StartMoveSound()
    {
        if (moveSound != null)
        {
            return;
        }
        moveSound = Sfx.GetCue("movable_block_slide");
        moveSound.Play();
    }

    public void StopMoveSound()
    {
        if (moveSound != null)
        {
            moveSound.Stop();
            moveSound = null;
        }
    }

    public override void Update()
    {
        // Blinks by toggling visibility every third cooldown frame and forces it back on when the
        // cooldown ends. Segments copy the head's visibility.
        if (damageCooldown > 0)
        {
            damageCooldown--;
            if (damageCooldown == 0)
            {
                Graphic.IsVisible = true;
                foreach (BodySegment bodyPiece in bodyPieces)
                {
                    bodyPiece.Graphic.IsVisible = true;
                }
            }
            else if (damageCooldown % 3 == 0)
            {
                Graphic.IsVisible = !Graphic.IsVisible;
                foreach (BodySegment bodyPiece in bodyPieces)
                {
                    bodyPiece.Graphic.IsVisible = Graphic.IsVisible;
                }
            }
        }
        if (health > 0)
        {
            // Sends only one contact hit per frame, from the first overlapping part, with that
            // part's entity as the sender.
            foreach (Collider collider in colliders)
            {
                if (Collider.Collide(collider, Player.Instance.SpriteCollider))
                {
                    Player.Instance.OnMessageReceived(collider.Entity, Messages.Damage, new DamageData
                    {
                        DamageAmount = 2,
                        Knockback = true
                    });
                    break;
                }
            }
            stateMachine.Update();
            if (move)
            {
                // Adds a side-to-side wobble. (-movement.Y, movement.X) is perpendicular to travel
                // and is scaled by a sine of the frame count with amplitude 0.3. This sits on top
                // of a forward speed of 1.25 per frame.
                Vector2 sum = new Vector2(0f - movement.Y, movement.X) * (float)Math.Sin(ShipwreckGame.Instance.FrameCount / 5f) * 0.3f;
                Position += movement * 1.25f + sum;
                // Head rotation follows the travel direction: Down 0, Up pi, Right -PiOver2, Left
                // PiOver2.
                switch (movement.GetDirectionFromVector())
                {
                    case Direction.Down:
                        head.Rotation = 0f;
                        break;
                    case Direction.Up:
                        head.Rotation = (float)Math.PI;
                        break;
                    case Direction.Right:
                        head.Rotation = -MathHelper.PiOver2;
                        break;
                    case Direction.Left:
                        head.Rotation = MathHelper.PiOver2;
                        break;
                }
            }
            if (spaceTail)
            {
                // Shifts the trail one slot older. Walking backwards means no entry is overwritten
                // before it is copied, and the oldest pose in the last slot is dropped.
                for (int i = breadCrumbs.Length - 2; i >= 0; i--)
                {
                    breadCrumbs[i + 1] = breadCrumbs[i];
                }
                breadCrumbs[0] = new BreadCrumb
                {
                    Position = Position,
                    Rotation = head.Rotation
                };
                for (int i = 0; i < bodyPieceCount; i++)
                {
                    // Piece i follows the head pose from (i+1)*7-1 frames ago; the last piece uses
                    // the last slot.
                    bodyPieces[i].Position = breadCrumbs[(i + 1) * pieceSpacing - 1].Position;
                    bodyPieces[i].Sprite.Rotation = breadCrumbs[(i + 1) * pieceSpacing - 1].Rotation;
                }
            }
        }
        base.Update();
    }
}
