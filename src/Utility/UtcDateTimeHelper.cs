/*
 * Time source that reports the current time in UTC.
 */
using System;

namespace Shipwreck.Utility
{
	public class UtcDateTimeHelper : IDateTimeHelper
	{
		public DateTime Now => DateTime.UtcNow;
	}
}
