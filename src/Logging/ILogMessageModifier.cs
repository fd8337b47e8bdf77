/*
 * Rewrites a log message for its severity and returns the result.
 */
namespace Shipwreck.Logging
{
	public interface ILogMessageModifier
	{
		string Apply( LogSeverity severity, string message );
	}
}
