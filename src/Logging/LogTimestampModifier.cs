/*
 * Prepends the helper's current time in square brackets, formatted with the given pattern. The
 * pattern defaults to year-month-day followed by 24-hour time with seconds.
 */
using Shipwreck.Utility;

namespace Shipwreck.Logging {
  public class LogTimestampModifier : ILogMessageModifier {
    private const string DefaultDateTimeFormat = "yyyy-MM-dd HH:mm:ss";
    private readonly IDateTimeHelper _dateTimeHelper;
    private readonly string _dateTimeFormat;

    public LogTimestampModifier(IDateTimeHelper dateTimeHelper, string dateTimeFormat = DefaultDateTimeFormat) {
      _dateTimeHelper = dateTimeHelper;
      _dateTimeFormat = dateTimeFormat;
    }

    public string Apply(LogSeverity severity, string message) => $"[{_dateTimeHelper.Now.ToString(_dateTimeFormat)}] {message}";
  }
}
