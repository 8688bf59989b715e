/*
 * Activates the service's two NLog-based log configurations, each pointed at a fresh temp folder,
 * and uses stat to check that the log folder inside gets no write permission for other accounts.
 * FolderLogger gives CombinedNLogBase its own default configuration and a single target name.
 * JoinedLogger receives its configuration text through Active. Each test deactivates its logger
 * before deleting the folder its file target points into.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using PRINORA.Channel.Contract.OperationContract;
using Tortevik.Net.DorneDex.Service;
using Tortevik.Net.DorneDex.Service.Context;
using Tortevik.Net.DorneDex.Service.PRINORA.Logging;
using Tortevik.Net.DorneDex.Service.PRINORA.PipeToApp;
using Xunit;

namespace DorneDex.Tests.Service
{
	/// <summary>
	/// The service's log configurations (038 CombinedNLogBase, BaseJoiningNlog) as the advanced log's
	/// switch in the desktop apps or the web service's messages activate them: the log's folder stays
	/// the service's own.
	/// </summary>
	public class AdvancedLogFolderTests
	{
		private sealed class FolderLogger : CombinedNLogBase
		{
			private readonly string _folder;

			public FolderLogger(string folder) : base(new ServiceContext(new DorneDexService(), null)) { _folder = folder; }

			public override string ConfigurationFullFileName => Path.Combine(_folder, "nlog.config");

			protected override IEnumerable<string> TargetNames { get { yield return "FolderLogFile"; } }

			/// <summary>
			/// The file target writes under folder/log, and the rule sends only Fatal messages from
			/// the logger named AdvancedLogFolderTests to it.
			/// </summary>
			public override string GetDefaultConfiguration() =>
				"<nlog xmlns='http://www.nlog-project.org/schemas/NLog.xsd' xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance'>" +
				"<targets><target name='FolderLogFile' xsi:type='File' fileName='" + _folder + "/log/advanced.log' /></targets>" +
				"<rules><logger name='AdvancedLogFolderTests' minlevel='Fatal' writeTo='FolderLogFile' /></rules></nlog>";
		}

		private sealed class JoinedLogger : BaseJoiningNlog
		{
			public JoinedLogger(ServiceContext context, string folder) : base(context) { PathOfConfguration = Path.Combine(folder, "nlog.config"); }

			public override string PathOfConfguration { get; }

			/// <summary>
			/// No upload is needed in these tests, so it does nothing.
			/// </summary>
			public override void UploadLog() { }
		}

		private static int OthersMode(string folder)
		{
			using (var stat = Process.Start(new ProcessStartInfo("stat", "-c %a \"" + Path.Combine(folder, "log") + "\"") { UseShellExecute = false, RedirectStandardOutput = true }))
			{
				// stat -c %a prints the mode as octal digits, which are parsed in base 8, and & 7
				// keeps the others' digit. For 775, 0o775 = 509 and 509 & 7 = 5, whose write bit
				// (2) is clear.
				var mode = Convert.ToInt32(stat.StandardOutput.ReadToEnd().Trim(), 8);
				stat.WaitForExit();
				return mode & 7;
			}
		}

		[Fact]
		public void ActivatedLog_LeavesItsFolderClosedToOtherAccounts()
		{
			var folder = Path.Combine(Path.GetTempPath(), "dornedex-log-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(folder, "log"));
			var logger = new FolderLogger(folder);
			try
			{
				logger.ActivateConfiguration(null);

				// Only the write bit of the others' digit is asserted; read and execute may
				// remain.
				Assert.Equal(0, OthersMode(folder) & 2);
			}
			finally
			{
				// Deactivation comes before the delete, while the folder the target writes into
				// still exists.
				logger.Deactivate(true);
				Directory.Delete(folder, true);
			}
		}

		[Fact]
		public void JoinedLog_LeavesItsFolderClosedToOtherAccounts()
		{
			var folder = Path.Combine(Path.GetTempPath(), "dornedex-log-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(folder, "log"));
			// The joining logger gets a context whose desktop callback has no connected apps.
			var context = new ServiceContext(new DorneDexService(), null) { DesktopCallback = new DesktopCallbak(new ConcurrentDictionary<string, ICallbackDesktopAppService>()) };
			var logger = new JoinedLogger(context, folder);
			try
			{
				logger.Active("<nlog xmlns='http://www.nlog-project.org/schemas/NLog.xsd' xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance'>" +
					"<targets><target name='JoinedLogFile' xsi:type='File' fileName='" + folder + "/log/joining.log' /></targets>" +
					"<rules><logger name='AdvancedLogFolderTests' minlevel='Fatal' writeTo='JoinedLogFile' /></rules></nlog>");

				Assert.True(logger.IsActive);
				Assert.Equal(0, OthersMode(folder) & 2);
			}
			finally
			{
				logger.Deactive();
				Directory.Delete(folder, true);
			}
		}
	}
}
