/*
 * Sends log messages through an ordered list of steps, each either a text modifier or an output
 * with a severity filter. Steps run in the order they were added, so a modifier changes only what
 * later outputs receive. Debug calls are removed from non-DEBUG builds, together with the
 * evaluation of their arguments.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Shipwreck.Logging
{
	public sealed class Logger
	{
		/// <summary>
		/// Holds either a modifier or an output. Severity matters only for an output.
		/// </summary>
		private class LoggerStep
		{
			public ILogMessageModifier Modifier;
			public ILogMessageOutput Output;
			public LogSeverity Severity;
		}

		private readonly List<LoggerStep> _steps = new List<LoggerStep>();

		public void Add(ILogMessageModifier modifier)
		{
			_steps.Add(new LoggerStep { Modifier = modifier });
		}

		public void Add(ILogMessageOutput output, LogSeverity severity)
		{
			_steps.Add(new LoggerStep { Output = output, Severity = severity });
		}

		[Conditional("DEBUG")]
		public void Debug(string message)
		{
			Log(LogSeverity.Debug, message);
		}

		[Conditional("DEBUG")]
		public void Debug(string format, params object[] args)
		{
			Log(LogSeverity.Debug, string.Format(format, args));
		}

		public void Error(string message)
		{
			Log(LogSeverity.Error, message);
		}

		public void Error(string format, params object[] args)
		{
			Log(LogSeverity.Error, string.Format(format, args));
		}

		public void Info(string message)
		{
			Log(LogSeverity.Info, message);
		}

		public void Info(string format, params object[] args)
		{
			Log(LogSeverity.Info, string.Format(format, args));
		}

		public void Log(LogSeverity severity, string message)
		{
			// Multi-line messages are logged one line at a time, and blank lines and null are dropped.
			foreach (var line in (message ?? string.Empty).Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries))
			{
				// Each line starts from its original text; modified text carries forward only
				// through that line's steps.
				var text = line;
				foreach (var step in _steps)
				{
					if (step.Modifier != null)
					{
						text = step.Modifier.Apply(severity, text);
					}
					else
					{
						if (step.Output != null)
						{
							// The step's severity is used as a flag set. An output added with
							// Error | Info receives lines logged at either of those levels.
							if (step.Severity.HasFlag(severity))
								step.Output.WriteLog(text);
						}
					}
				}
			}
		}
	}
}
