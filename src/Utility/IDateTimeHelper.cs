/*
 * Supplies the current time through a Now property.
 */
using System;

namespace Shipwreck.Utility
{
	public interface IDateTimeHelper
	{
		DateTime Now { get; }
	}
}
