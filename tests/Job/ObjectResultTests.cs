using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using DorneDex.Stubs.WebService;
using DorneDex.Tests.Service;
using Net.Tortevik.DorneDex.Tools.Wcf;
using Net.Tortevik.PRINORA.Context.ChannelToService;
using Net.Tortevik.PRINORA.Context.Model.Common;
using Net.Tortevik.PRINORA.Context.Model.NotificationChannel;
using PRINORA.Channel.Contract.DataContract;
using PRINORA.Channel.Contract.DataContract.Credentials;
using PRINORA.Channel.Contract.DataContract.Destination;
using PRINORA.Channel.Contract.DataContract.Destination.Folder;
using PRINORA.Channel.Contract.DataContract.Enum;
using PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption.MySql;
using PRINORA.Channel.Contract.DataContract.JobInfo.DatabaseBackup;
using PRINORA.Channel.Contract.DataContract.Notification;
using PRINORA.Channel.Contract.DataContract.ScheduleInfo;
using Tests.MySql;
using Tortevik.SqlServerMeta;
using Xunit;

namespace Tests.Job
{
	/// <summary>
	/// Each object's result of a run, as the job records it when the object's backup ends: a MySQL
	/// job of two databases and one that is not there, saved over the desktop channel with a Teams
	/// channel and run from the command line (behind the signature check): the Teams end report
	/// counts the two databases, the run's history the failed dump, its objects' results all three.
	/// </summary>
	public class ObjectResultTests : IClassFixture<MariaDbServer>
	{
		private readonly MariaDbServer _maria;

		public ObjectResultTests(MariaDbServer maria)
		{
			_maria = maria;
		}

		[MariaDbFact]
		public void ARunsEndReport_CountsItsObjects_AndTheHistoryItsFailedDump()
		{
			// resultgone is never created, so its dump is the one that fails.
			_maria.Sql("CREATE DATABASE resulta; CREATE DATABASE resultb;");
			var store = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "dornedex-results-" + Guid.NewGuid().ToString("N").Substring(0, 8))).FullName;
			// The Teams webhook is a local listener on a free port.
			var hookPort = LocalPorts.FreePort();
			var posted = new List<string>();
			using (var hook = new HttpListener())
			using (var web = new WebServiceStandIn().Start())
			using (var service = new ServiceConsole(web.BaseAddress.TrimEnd('/'), behind: true).Start())
			{
				hook.Prefixes.Add($"http://127.0.0.1:{hookPort}/");
				hook.Start();
				// The background thread keeps each posted body; it ends when disposing the
				// listener makes GetContext throw.
				new Thread(() =>
				{
					try
					{
						for (;;)
						{
							var context = hook.GetContext();
							using (var reader = new StreamReader(context.Request.InputStream))
								lock (posted) posted.Add(reader.ReadToEnd());
							context.Response.Close();
						}
					}
					catch (HttpListenerException) { }
					catch (ObjectDisposedException) { }
				}) { IsBackground = true }.Start();
				// The desktop channel finds the service through this port base, searching a range
				// of 5000.
				Environment.SetEnvironmentVariable("DORNEDEX_NETPIPE_PORT_BASE", service.PortBase.ToString());
				Environment.SetEnvironmentVariable("DORNEDEX_NETPIPE_PORT_RANGE", "5000");
				// The channel's calls end in the product signature check, which this scope lets
				// assemblies built here pass.
				using (DorneDex.Tests.Behind.PassSignatureCheck(typeof(WcfExtensions).Assembly))
				using (var channel = new DesktopChannelHandler(new DesktopAppServiceCallback("results")))
				{
					// The service may not be listening yet. Retry once a second; after 60 tries
					// the socket error is no longer caught.
					for (int i = 0; !channel.IsOpened; i++)
					{
						try { Assert.NotNull(channel.ClientService); }
						catch (System.Net.Sockets.SocketException) when (i < 60) { Thread.Sleep(1000); }
					}
					var credentials = channel.RunF(s => s.SaveCredentials(new LocalMySqlCredentialsInfo
					{
						Name = "MariaDB", ServerType = ServerType.MySqlServer, HostName = "127.0.0.1", MySqlPort = _maria.Port,
						UserName = MariaDbServer.User, Password = MariaDbServer.Password, PathToBinFolder = _maria.Tools, Timeout = 60
					})).GetValueOrThrow();
					var job = channel.RunF(s => s.LoadLastJobInfo()).GetValueOrThrow();
					job.BackupOptionsInfo = channel.RunF(s => s.GetDefaultBackupOptions(credentials.ServerType)).GetValueOrThrow();
					((MySqlBackupOptionsInfo)job.BackupOptionsInfo).SqlColumnStatistics = null;
					job.DataBackupInfo = new DataBackupInfo { DataBases = new[] { new DbInfo { Name = "resulta" }, new DbInfo { Name = "resultb" }, new DbInfo { Name = "resultgone" } } };
					var destination = (JobDestinationFolderInfo)channel.RunF(s => s.LoadDefaultDestinationSettings(0, DestinationType.Folder, null)).GetValueOrThrow();
					destination.FolderDestinationSettingsInfo.Path = store;
					// The temp folder sits under store, so the final Directory.Delete removes it
					// too.
					var jobId = channel.RunF(s => s.SaveFullJob(new JobMetaInfo { Name = "Results", JobType = JobType.Backup }, credentials, job,
						new ScheduleInfo { StartAt = DateTime.UtcNow }, new BaseJobDestintionInfo[] { destination }, null,
						new JobCommonSettingsInfo { TempFolder = Path.Combine(store, "temp") })).GetValueOrThrow();
					// As the job page's notification control adds a channel (its settings window's OK).
					var teams = new JobNotificationChannelItemModel(jobId, NotificationChannelType.MsTeams, channel) { IsSuccessEnabled = true, IsFailureEnabled = true };
					teams.Settings.LoadNotificationChannelSettingsCommand.Execute();
					teams.Settings.Name = "ops";
					teams.Settings.WebhookUrl = $"http://127.0.0.1:{hookPort}/teams";
					teams.Settings.SaveNotificationChannelSettingsCommand.Execute();

					// The run's output in Item2 serves as the assertion message if the counts are
					// wrong.
					var run = service.RunCommandLine("-runJob", "-jobId", jobId.ToString());

					var history = Assert.Single(channel.RunF(s => s.LoadJobExecHistory(0, 10, jobId)).GetValueOrThrow());
					// Two dumps succeed and resultgone fails.
					Assert.True(history.ObjectSuccess == 2 && history.ObjectNoSuccess == 1, run.Item2);
					var results = channel.RunF(s => s.LoadJobObjects(history.Id)).GetValueOrThrow().JobBackupResults;
					Assert.Equal(new[] { "resulta", "resultb", "resultgone" }, results.Select(x => x.ObjectName).OrderBy(x => x));
					// The list is locked because the listener thread adds to it; the run posts
					// exactly one report.
					lock (posted)
						Assert.Matches(new Regex(@"Objects:\s+2\b"), Assert.Single(posted));
				}
				service.Stop();
			}
			Directory.Delete(store, true);
		}
	}
}
