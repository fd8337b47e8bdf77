/*
 * Appends each message as a line to a named file, opening and closing the file on every write.
 */
using System.IO;

namespace Shipwreck.Logging
{
	public class LogFileOutput : ILogMessageOutput
	{
		private readonly string _filename;

		public LogFileOutput(string filename)
		{
			_filename = filename;
		}

		public void WriteLog(string text)
		{
			using (var writer = File.AppendText(_filename))
			{
				writer.WriteLine(text);
			}
		}
	}
}
