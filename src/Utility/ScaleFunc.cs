/*
 * Maps one float progress value to a scaled float.
 */
namespace Shipwreck.Utility
{
	public delegate float ScaleFunc( float progress );
}
