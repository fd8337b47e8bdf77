/*
 * A harmless wanderer that drifts at 0.3 pixels per frame and turns by a small random angle every
 * 15 to 30 frames. It bounces off screen barriers, and any damage message removes it with a poof.
 */
using System;
using Microsoft.Xna.Framework;
using Shipwreck.Graphics;
using Shipwreck.Physics;
using Shipwreck.Utility;
using Random = Shipwreck.Utility.Random;

namespace Shipwreck.Entities;

internal class Butterfly : Entity, IAlwaysUpdate
{
    /// <summary>
    /// The largest random turn, in radians, applied each time a new direction is picked.
    /// </summary>
    private const float turn = 0.39269909f;

    private Vector2 direction;

    private float directionAngle;

    private int directionTime;

    private readonly AnimatedSprite sprite;

    [MapConstructor]
    public Butterfly(string id, Rectangle bounds, string tileset)
    {
        Name = id;
        Position = bounds.Center.ToVector2();
        DrawOrder = 10;
        Mask = (int)Masks.Enemy;
        AtlasTexture texture = TextureDB.GetTexture(tileset);
        sprite = new AnimatedSprite(texture.Texture)
        {
            Origin = new Point(8, 8),
            SourceRect = texture.SourceRectangle
        };
        sprite.AddAnimations(TextureDB.GetSpriteAnimations(tileset), new Point(texture.SourceRectangle.X, texture.SourceRectangle.Y));
        sprite.SetAnimation("fly");
        Graphic = sprite;
        Collider = new ColliderList(new SpriteCollider(sprite), new RectangleCollider(new Rectangle(-5, -5, 10, 10)));
        directionAngle = Random.NextFloat((float)Math.PI * 2f);
        PickDirection();
    }

    public override void OnMessageReceived(Entity sender, int messageId, object messageData)
    {
        if (messageId == Messages.Damage)
        {
            World.SpawnPoof(Position);
            World.Remove(this);
        }
    }

    public override void Update()
    {
        directionTime--;
        // Only reaching exactly 0 triggers a new pick; PickDirection resets the timer.
        if (directionTime == 0)
        {
            PickDirection();
        }
        if (direction.X > 0f)
        {
            sprite.Mirror = Mirror.None;
        }
        else if (direction.X < 0f)
        {
            sprite.Mirror = Mirror.Horizontal;
        }
        Sweep(direction * 0.3f, (int)Masks.ScreenBarrier);
        base.Update();
    }

    protected override bool OnSweepCollideX(Collider collider, int sign)
    {
        // Flips only when the heading points into the barrier. A positive sign with an angle
        // between -PiOver2 and PiOver2 means moving right; a negative sign with an angle outside
        // that range means moving left.
        if ((sign > 0 && directionAngle > -MathHelper.PiOver2 && directionAngle < MathHelper.PiOver2) || (sign < 0 && (directionAngle < -MathHelper.PiOver2 || directionAngle > MathHelper.PiOver2)))
        {
            direction.X *= -1f;
            directionAngle = Vector2Ex.Angle(direction);
            PickDirection();
        }
        return base.OnSweepCollideX(collider, sign);
    }

    protected override bool OnSweepCollideY(Collider collider, int sign)
    {
        // Same test vertically: the sign of the angle must match the sign of the Y collision.
        if ((sign > 0 && directionAngle > 0f) || (sign < 0 && directionAngle < 0f))
        {
            direction.Y *= -1f;
            directionAngle = Vector2Ex.Angle(direction);
            PickDirection();
        }
        return base.OnSweepCollideY(collider, sign);
    }

    private void PickDirection()
    {
        // WrapAngle keeps the angle between -pi and pi, which the collision checks depend on.
        directionAngle = MathHelper.WrapAngle(directionAngle + Random.NextFloat(-turn, turn));
        direction = Vector2Ex.FromAngle(directionAngle);
        directionTime = Random.Next(15, 30);
    }
}
