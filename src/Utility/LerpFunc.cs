/*
 * Interpolates between start and end of type T at a float progress.
 */
namespace Shipwreck.Utility
{
	public delegate T LerpFunc<T>( T start, T end, float progress );
}
