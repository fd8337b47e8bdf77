/*
 * Boolean test taking a pair of colliders.
 */
namespace Shipwreck.Physics
{
	public delegate bool CollisionFunc( Collider a, Collider b );
}
