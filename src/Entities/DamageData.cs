/*
 * Damage payload: an amount, knockback flags, a shake switch and a weapon object.
 */
namespace Shipwreck.Entities
{
	public struct DamageData
	{
		public int DamageAmount;
		public bool Knockback;
		public bool KnockbackPlus;
		public bool SuppressScreenShake;
		public object Weapon;
	}
}
