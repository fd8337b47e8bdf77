/*
 * Prefixes each message with its severity name in upper case, for example [ERROR] for
 * LogSeverity.Error.
 */
using Shipwreck.Utility;

namespace Shipwreck.Logging {
  public class LogSeverityPrefixModifier : ILogMessageModifier {
    public string Apply(LogSeverity severity, string message) => $"[{severity.ToString().ToUpper()}] {message}";
  }
}
