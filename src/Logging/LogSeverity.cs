/*
 * Severity flags, one bit each; All combines the three levels.
 */
using System;

namespace Shipwreck.Logging
{
	[Flags]
	public enum LogSeverity
	{
		None = 0,

		Debug   = 1 << 0,
		Info    = 1 << 1,
		Error   = 1 << 2,
		All     = Debug | Info | Error
	}
}
