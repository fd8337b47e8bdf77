namespace Shipwreck.Utility
{
	public struct Vector4
	{
	}
}
