using System.IO;
using Net.Tortevik.DorneDex.Tools.DynamicLog;
using NLog;
using Xunit;

namespace Tests.Log
{
	public class NLogHandlerTests
	{
		/// <summary>
		/// A File target with a level|message layout and one rule for this test's logger name, so
		/// file lines can be compared exactly.
		/// </summary>
		private static string Configuration(string target, string file, string level) =>
			"<nlog xmlns=\"http://www.nlog-project.org/schemas/NLog.xsd\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\">" +
			"<targets><target name=\"" + target + "\" xsi:type=\"File\" fileName=\"" + file + "\" layout=\"${level}|${message}\" /></targets>" +
			"<rules><logger name=\"NLogHandlerTests\" minlevel=\"" + level + "\" writeTo=\"" + target + "\" /></rules></nlog>";

		[Fact]
		public void UpdateConfiguration_WritesTheFileAndReplacesTheAttachedRules()
		{
			var dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			// The config folder is never created by the test, so UpdateConfiguration has to create
			// it.
			var config = Path.Combine(dir, "log", "nlog.config");
			var logFile = Path.Combine(dir, "update.log");
			var logger = LogManager.GetLogger("NLogHandlerTests");
			try
			{
				NLogHandler.UpdateConfiguration(config, Configuration("nlogHandlerTests", logFile, "Info"));
				// Below the Info minimum, so it must not reach the file.
				logger.Debug("hidden");
				logger.Info("first");
				// The second call for the same path replaces the rules attached before, so each
				// message is written once.
				NLogHandler.UpdateConfiguration(config, Configuration("nlogHandlerTests", logFile, "Debug"));
				logger.Debug("second");
				LogManager.Flush();

				Assert.Equal(logFile, NLogHandler.GetPathOfLog(config));
				Assert.Equal(new[] { "Info|first", "Debug|second" }, File.ReadAllLines(logFile));
			}
			finally
			{
				// Removing this logger's rules stops the shared NLog configuration from writing
				// into the folder deleted below.
				NLogHandler.DetachConfiguration(config);
				var rules = LogManager.Configuration?.LoggingRules;
				if (rules != null)
					foreach (var rule in System.Linq.Enumerable.ToArray(rules))
						if (rule.LoggerNamePattern == "NLogHandlerTests")
							rules.Remove(rule);
				Directory.Delete(dir, true);
			}
		}
	}
}
