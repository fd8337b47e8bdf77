/*
 * Flip flags; Both is Horizontal | Vertical, value 3.
 */
using System;

namespace Shipwreck.Graphics
{
	[Flags]
	public enum Mirror
	{
		None       = 0,
		Horizontal = 1,
		Vertical   = 2,
		Both       = 3
	}
}
