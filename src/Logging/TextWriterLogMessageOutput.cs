/*
 * Writes each log text as one line to a TextWriter. The factory methods wrap whichever Console.Out
 * or Console.Error is current when they are called.
 */
using System.IO;

namespace Shipwreck.Logging {
  public class TextWriterLogMessageOutput : ILogMessageOutput {
    private readonly TextWriter _writer;

    public TextWriterLogMessageOutput(TextWriter writer) => _writer = writer;

    public static TextWriterLogMessageOutput CreateStandardError() => new TextWriterLogMessageOutput(System.Console.Error);

    public static TextWriterLogMessageOutput CreateStandardOutput() => new TextWriterLogMessageOutput(System.Console.Out);

    public void WriteLog(string text) => _writer.WriteLine(text);
  }
}
