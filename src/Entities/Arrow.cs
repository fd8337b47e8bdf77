/*
 * Flies an arrow in one of four directions and decides in OnCollide what each hit does. Reset must
 * run before each shot, since it sets the texture, hit box and velocity and clears whatever a
 * previous shot left. While moving, Update sweeps against tiles, obstacles, shields, switches and
 * the shot's attack mask, and hits come back through OnSweepCollideX/Y. A damaged target removes
 * the arrow at once; other hits mark it stopped, after which Update drifts it by stoppedDrift and
 * fades it out over 20 updates before removing it.
 */
#region Using Statements
using Shipwreck.Audio;
using Shipwreck.Content;
using Shipwreck.Entities.EntityItems;
using Shipwreck.Graphics;
using Shipwreck.Physics;
using Shipwreck.State;
using Shipwreck.Utility;
using Microsoft.Xna.Framework;
#endregion

namespace Shipwreck.Entities
{
	class Arrow : Projectile
	{
	    public Entity Shooter;
		private readonly Sprite sprite;
	    /// <summary>
	    /// Bits OR'd into the sweep mask in Update; an entity whose Mask shares any bit with it
	    /// takes damage and consumes the arrow in OnCollide.
	    /// </summary>
	    private int attackMask;
		private readonly RectangleCollider rectCollider;
		private bool stopped;
		private Vector2 stoppedDrift;
		private Vector2 velocity;
        /// <summary>
        /// True while the arrow may still overlap a low collidable object from its spawn point;
        /// Update clears it once the overlap ends, and Reset sets it again.
        /// </summary>
        private bool intersectingTilesAtStart = true;
	    /// <summary>
	    /// The alpha formula in Update divides by 20, so this start value and that divisor must
	    /// match.
	    /// </summary>
	    private int removeTimer = 20;
		
		public Arrow()
		{
			this.Mask = (int)Masks.Projectile;
		    var texture = TextureDB.GetTexture("arrow_right");
		    this.Graphic = this.sprite = new Sprite(texture.Texture)
		                                         {
		                                             SourceRect = texture.SourceRectangle,
		                                             Origin = new Point(8, 8)
		                                         };

		    this.Collider = new ColliderList(new SpriteCollider(this.sprite),
		                                     this.rectCollider = new RectangleCollider(new Rectangle(0, 0, 1, 1))
		                                                                  {
		                                                                      ManualFilter = o => o is TileCollider
		                                                                  });
		}

		public override void HitShield(Shield shield)
		{
			this.Collider.IsEnabled = false;
			this.stopped = true;
		    Sfx.Play("shield_stopped_projectile");

			// Random spread of ±Pi/8 (22.5 degrees) added to the reversed flight angle; for
			// example, a right-moving arrow at angle 0 drifts back at Pi plus up to 22.5 degrees
			// either way.
			float angle = Random.NextFloat(-MathHelper.PiOver4 / 2f, MathHelper.PiOver4 / 2f);
			this.stoppedDrift = Vector2Ex.FromAngle(Vector2Ex.Angle(this.velocity) + MathHelper.Pi + angle);
		}

	    public override void OnStart()
	    {
	        // An arrow that enters the world already inside a shield is deflected at once rather
	        // than waiting for a sweep.
	        var col = this.Collide((int)Masks.Shield);
	        if (col != null)
	        {
	            this.HitShield(col.Entity as Shield);
	        }
	    }

	    public void Reset(Entity shooter, Vector2 position, Direction direction, int attackMask)
		{
			this.sprite.Color = Color.White;
			this.removeTimer = 20;
			this.stopped = false;
			this.stoppedDrift = Vector2.Zero;
		    this.intersectingTilesAtStart = true;

            this.Shooter = shooter;
			this.Position = position;
			this.attackMask = attackMask;

			var rect = new Rectangle();
			AtlasTexture texture = null;
			// Each direction picks its texture, a unit velocity and a hit box that is 11 pixels
			// long along the flight axis and 5 across it.
			switch (direction)
			{
				case Direction.Down:
					texture = TextureDB.GetTexture("arrow_down");
					this.velocity = new Vector2(0, 1);
					rect = new Rectangle(-3, -6, 5, 11);
					break;
				case Direction.Up:
					texture = TextureDB.GetTexture("arrow_up");
					this.velocity = new Vector2(0, -1);
					rect = new Rectangle(-2, -5, 5, 11);
					break;
				case Direction.Left:
					texture = TextureDB.GetTexture("arrow_left");
					this.velocity = new Vector2(-1, 0);
					rect = new Rectangle(-5, -3, 11, 5);
					break;
				// Right and any other value end up here.
				default:
					texture = TextureDB.GetTexture("arrow_right");
					this.velocity = new Vector2(1, 0);
					rect = new Rectangle(-6, -2, 11, 5);
					break;
			}

			this.sprite.Texture = texture.Texture;
			this.sprite.SourceRect = texture.SourceRectangle;
			this.rectCollider.LocalBounds = rect;
			// Scales the unit velocity to 4 pixels per update, the distance each Sweep covers.
			this.velocity *= 4;
			this.Collider.IsEnabled = true;
		}

		public override void Update()
		{
			if (this.stopped)
			{
			    // Counts from 20 down to 0, so the arrow drifts and fades on 19 updates and is
			    // removed on the 20th; at removeTimer 10 the alpha is 255*0.5, cast to 127.
			    --this.removeTimer;
			    if (this.removeTimer == 0)
			    {
			        World.Remove(this);
			    }
			    else
			    {
			        this.Position += this.stoppedDrift;
			        this.sprite.Color.A = (byte) (255*(this.removeTimer/20f));
			    }
			}
			else
			{
				Masks mask = Masks.Tiles | Masks.CollidableObjectHigh | Masks.BreakableObject | Masks.Shield | Masks.CollidableObjectLow | Masks.ImpactSwitch;

                // While the arrow is still inside the low object it spawned in, that layer is
                // dropped from the mask so the arrow does not stop at once; after the first update
                // with no such overlap, the layer is swept again for the rest of the flight.
                if (intersectingTilesAtStart)
                {
                    if (Collide((int)Masks.CollidableObjectLow) == null)
                    {
                        intersectingTilesAtStart = false;
                    }
                    else
                    {
                        mask &= ~Masks.CollidableObjectLow;
                    }
                }

                Sweep(this.velocity, (int)mask | this.attackMask);
			}

			base.Update();
		}

		protected override bool OnSweepCollideX(Collider collider, int sign)
		{
			return this.OnCollide(collider, true, sign);
		}

		protected override bool OnSweepCollideY(Collider collider, int sign)
		{
			return this.OnCollide(collider, false, sign);
		}

		private bool OnCollide(Collider collider, bool xAxis, int sign)
		{
			if (this.stopped)
				return false;

			if (collider.Entity is BossRockMan)
			{
                Sfx.Play("arrow_hit");
                this.stopped = true;
				
                float angle = Random.NextFloat(-MathHelper.PiOver4 / 2f, MathHelper.PiOver4 / 2f);
				// Sign 1 on X gives angle Pi and otherwise 0; sign 1 on Y gives -Pi/2 and
				// otherwise Pi/2, each with the same ±Pi/8 spread as HitShield.
				if (xAxis)
				{
					this.stoppedDrift = Vector2Ex.FromAngle((sign == 1 ? MathHelper.Pi : 0f) + angle);
				}
				else
				{
					this.stoppedDrift = Vector2Ex.FromAngle((sign == 1 ? -MathHelper.PiOver2 : MathHelper.PiOver2) + angle);
				}
				
				return true;
			}

			if (collider.Entity is Shield)
			{
				this.HitShield(collider.Entity as Shield);
				return true;
			}

			// A damaged target consumes the arrow; it counts as stopped, so the rest of this sweep
			// hits nothing more.
			if ((this.attackMask & collider.Entity.Mask) != 0)
			{
				collider.Entity.OnMessageReceived(this.Shooter, Messages.Damage, new DamageData()
				                                                                         {
																							 Weapon = this,
																							 DamageAmount = 1,
					                                                                         Knockback = true
				                                                                         });

				this.stopped = true;
				// The arrow is removed here instead of fading, and this branch returns false,
				// unlike the other hit branches.
				World.Remove(this);
				return false;
			}

            if ((collider.Entity.Mask & (int)Masks.BreakableObject) != 0)
            {
                // we're hitting something that can break, send the damage without knockback and continue on.
                collider.Entity.OnMessageReceived(this.Shooter, Messages.Damage, new DamageData()
                {
                    Weapon = this,
                });
            }

            // Any other hit (tiles, obstacles, switches, and breakable objects after their damage)
            // stops the arrow; stoppedDrift is still zero from Reset, so it fades where it stuck.
            this.stopped = true;
		    if (collider.Entity is ImpactSwitch)
		    {
                Sfx.Play("arrow_hit");
                collider.Entity.OnMessageReceived(this.Shooter, Messages.Damage, null);
            }
            else
		    {
		        Sfx.Play("arrow_hit");
            }

			return true;
		}
	}
}
