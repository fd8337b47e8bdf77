/*
 * Forwards each WriteLine(string) call to the logger at one fixed severity. Other Write and
 * WriteLine overloads keep TextWriter's base behaviour.
 */
using System.IO;
using System.Text;

namespace Shipwreck.Logging {
  public class LoggerRedirectTextWriter : TextWriter {
    private readonly Logger _logger;
    private readonly LogSeverity _logSeverity;

    public override Encoding Encoding { get; } = Encoding.UTF8;

    public LoggerRedirectTextWriter(Logger logger, LogSeverity logSeverity) {
      _logger = logger;
      _logSeverity = logSeverity;
    }

    public override void WriteLine(string line) {
      _logger.Log(_logSeverity, line);
    }
  }
}
