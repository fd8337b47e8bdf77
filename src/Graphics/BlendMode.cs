/*
 * Blending choices: alpha or additive, with alpha as the default.
 */
namespace Shipwreck.Graphics
{
	public enum BlendMode
	{
		Alpha,
		Additive
	}
}
