using System;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Shipwreck.Tests
{
	/// <summary>
	/// The game keeps its state in statics: tests run one at a time, with saves, logs and
	/// settings in a folder of their own.
	/// </summary>
	internal static class TestSetup
	{
		[ModuleInitializer]
		internal static void Init()
		{
			var home = Path.Combine(Path.GetTempPath(), "shipwreck-tests-" + Environment.ProcessId);
			Directory.CreateDirectory(home);
			Environment.SetEnvironmentVariable("XDG_DATA_HOME", home);
			Environment.SetEnvironmentVariable("ALSOFT_DRIVERS", "null");
		}
	}
}
