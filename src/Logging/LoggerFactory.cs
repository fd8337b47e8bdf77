/*
 * Builds the game's logger. It prunes old logs, names a new file after the UTC start time and
 * attaches severity and timestamp modifiers plus console and file outputs. It then routes Console
 * writes into the logger.
 */
using System;
using System.IO;
using System.Linq;
using Shipwreck.Utility;

namespace Shipwreck.Logging {
  internal static class LoggerFactory {
    public static string LogFile { get; private set; }

    public static Logger Create() {
      LogFile = Path.Combine(SetupLogDirectory(), DateTime.UtcNow.ToString("yyyy-MM-dd-HH-mm-ss") + ".txt");

      var logger = new Logger();

      logger.Add(new LogSeverityPrefixModifier());

      // The console outputs capture Console.Out and Console.Error before the redirects below
      // replace them, so logger output does not feed back into the logger.
      logger.Add(TextWriterLogMessageOutput.CreateStandardOutput(), LogSeverity.All);
      logger.Add(TextWriterLogMessageOutput.CreateStandardError(), LogSeverity.Error);
      logger.Add(new LogTimestampModifier(new UtcDateTimeHelper()));

      logger.Add(new LogFileOutput(LogFile), LogSeverity.All);

      Console.SetOut(new LoggerRedirectTextWriter(logger, LogSeverity.Info));
      Console.SetError(new LoggerRedirectTextWriter(logger, LogSeverity.Error));

      logger.Info("Starting log {0}", LogFile);

      return logger;
    }

    private static void DeleteAllButLatestLogs(string logDir, int count) {
      var logFiles = Directory.GetFiles(logDir, "*.txt");
      // File names are yyyy-MM-dd-HH-mm-ss stamps, so descending name order puts the newest first.
      // With 12 files, Skip(10) deletes the two oldest.
      var orderedFiles = logFiles.OrderByDescending(f => f);
      var filesToDelete = orderedFiles.Skip(count);

      foreach (var deleteFile in filesToDelete) {
        File.Delete(deleteFile);
      }
    }

    private static string SetupLogDirectory() {
      var logDir = Path.Combine(Constants.SaveDirectory, "logs");

      if (Directory.Exists(logDir)) {
        DeleteAllButLatestLogs(logDir, 10);
      } else {
        Directory.CreateDirectory(logDir);
      }

      return logDir;
    }
  }
}
