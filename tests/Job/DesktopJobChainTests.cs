using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using DorneDex.Stubs.WebService;
using DorneDex.Tests.Service;
using Ionic.Zip;
using Net.Tortevik.DorneDex.Tools.Wcf;
using Net.Tortevik.PRINORA.Context.ChannelToService;
using Net.Tortevik.PRINORA.Context.Model.Common;
using PRINORA.Channel.Contract.DataContract;
using PRINORA.Channel.Contract.DataContract.Credentials;
using PRINORA.Channel.Contract.DataContract.Destination;
using PRINORA.Channel.Contract.DataContract.Destination.Folder;
using PRINORA.Channel.Contract.DataContract.Enum;
using PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption.MySql;
using PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption.PostgreSql;
using PRINORA.Channel.Contract.DataContract.JobInfo.DatabaseBackup;
using PRINORA.Channel.Contract.DataContract.JobInfo.Email;
using PRINORA.Channel.Contract.DataContract.JobInfo.FolderBackup;
using PRINORA.Channel.Contract.DataContract.ScheduleInfo;
using Tests.MySql;
using Tests.PostgreSql;
using Tortevik.SqlServerMeta;
using Xunit;

namespace Tests.Job
{
	/// <summary>
	/// A backup job as a new user makes and runs it: the service started (behind the signature
	/// check) with the web service at its stand-in; over the desktop channel, as the desktop app's
	/// models call it (Subscribe, SaveCredentials, a folder destination, SaveFullJob; the job's
	/// settings loaded and saved back), a job of one database and a folder, encrypted; then the
	/// command line's run (-runJob -jobId N) stores one
	/// archive in the destination's folder that opens with the job's password and holds the dump and
	/// the folder's file, the run shows in the job's history with its log and its objects (each once),
	/// and its end mail reaches an SMTP server on loopback.
	/// </summary>
	public class DesktopJobChainTests : IClassFixture<MariaDbServer>, IClassFixture<PostgreSqlServer>
	{
		private const string JobPassword = "job pw";
		private readonly MariaDbServer _maria;
		private readonly PostgreSqlServer _postgres;

		public DesktopJobChainTests(MariaDbServer maria, PostgreSqlServer postgres)
		{
			_maria = maria;
			_postgres = postgres;
		}

		[MariaDbFact]
		public void AMySqlJob_SavedOverTheDesktopChannel_RunsToAnEncryptedArchiveInItsFolder()
		{
			_maria.Sql("CREATE DATABASE chain; CREATE TABLE chain.items (id INT PRIMARY KEY); INSERT INTO chain.items VALUES (7);");
			RunChain(new LocalMySqlCredentialsInfo
			{
				Name = "MariaDB", ServerType = ServerType.MySqlServer, HostName = "127.0.0.1", MySqlPort = _maria.Port,
				UserName = MariaDbServer.User, Password = MariaDbServer.Password, PathToBinFolder = _maria.Tools, Timeout = 60
			}, "chain", "CREATE TABLE `items`");
		}

		[PostgreSqlFact]
		public void APostgreSqlJob_SavedOverTheDesktopChannel_RunsToAnEncryptedArchiveInItsFolder()
		{
			_postgres.Sql("CREATE DATABASE chain;");
			_postgres.Sql("CREATE TABLE items (id int PRIMARY KEY); INSERT INTO items VALUES (7);", "chain");
			RunChain(new PostgreSqlCredentialsInfo
			{
				Name = "PostgreSQL", ServerName = "127.0.0.1", Port = _postgres.Port, UserName = "postgres", Password = PostgreSqlServer.Password,
				DefaultDatabaseName = "postgres", SslMode = SslMode.Disable
			}, "chain", "items");
		}

		private static void RunChain(CredentialsShortInfo credentials, string database, string dumpText)
		{
			var root = Path.Combine(Path.GetTempPath(), "dornedex-chain-" + Guid.NewGuid().ToString("N").Substring(0, 8));
			var docs = Directory.CreateDirectory(Path.Combine(root, "docs")).FullName;
			var store = Directory.CreateDirectory(Path.Combine(root, "store")).FullName;
			File.WriteAllText(Path.Combine(docs, "notes.txt"), "beside the database");
			try
			{
				using (var mail = new DorneDex.Tests.Service.Mail.SmtpReportMailTests())
				using (var web = new WebServiceStandIn().Start())
				using (var service = new ServiceConsole(web.BaseAddress.TrimEnd('/'), behind: true).Start())
				{
					Environment.SetEnvironmentVariable("DORNEDEX_NETPIPE_PORT_BASE", service.PortBase.ToString());
					Environment.SetEnvironmentVariable("DORNEDEX_NETPIPE_PORT_RANGE", "5000");
					using (DorneDex.Tests.Behind.PassSignatureCheck(typeof(WcfExtensions).Assembly))
					{
						using (var channel = new DesktopChannelHandler(new DesktopAppServiceCallback("chain")))
						{
							for (int i = 0; !channel.IsOpened; i++)
							{
								try { Assert.NotNull(channel.ClientService); } // the service opens its channels after its "Compleate."
								catch (System.Net.Sockets.SocketException) when (i < 60) { Thread.Sleep(1000); }
							}
							var saved = channel.RunF(s => s.SaveCredentials(credentials)).GetValueOrThrow();
							var job = channel.RunF(s => s.LoadLastJobInfo()).GetValueOrThrow();
							job.BackupOptionsInfo = channel.RunF(s => s.GetDefaultBackupOptions(credentials.ServerType)).GetValueOrThrow();
							if (job.BackupOptionsInfo is MySqlBackupOptionsInfo mySql)
								mySql.SqlColumnStatistics = null; // MariaDB's mysqldump has no --column-statistics
							job.DataBackupInfo = new DataBackupInfo { DataBases = new[] { new DbInfo { Name = database } } };
							job.FolderBackupInfo.Enabled = true;
							job.FolderBackupInfo.FolderInfos = new[] { new FolderInfo { Name = "docs", Path = docs } };
							job.CompressionInfo.IsEncryptionEnabled = true;
							job.CompressionInfo.Password = JobPassword;
							job.EmailInfo = new EmailInfo { Enabled = true, Success = "me@localhost", SuccessBackupTypes = new[] { PRINORA.Channel.Contract.DataContract.BackupType.Full }, EmailAdvancedSettingsInfo = new EmailAdvancedSettingsInfo
								{ EmailType = EmailType.Custom, FromEmail = "agent@localhost", SmtpMailServer = "127.0.0.1", PortMailServer = mail.Port } };
							var destination = (JobDestinationFolderInfo)channel.RunF(s => s.LoadDefaultDestinationSettings(0, DestinationType.Folder, null)).GetValueOrThrow();
							destination.FolderDestinationSettingsInfo.Path = store;
							var jobId = channel.RunF(s => s.SaveFullJob(new JobMetaInfo { Name = "Chain", JobType = JobType.Backup }, saved, job,
								new ScheduleInfo { StartAt = DateTime.UtcNow }, new BaseJobDestintionInfo[] { destination }, null,
								new JobCommonSettingsInfo { TempFolder = Path.Combine(root, "temp") })).GetValueOrThrow();
							var loaded = (JobSettingInfo)channel.RunF(s => s.LoadJobSettings(jobId)).GetValueOrThrow();
							channel.RunF(s => s.SaveBackupJobInfo(jobId, loaded.JobInfo)).GetValueOrThrow();

							var run = service.RunCommandLine("-runJob", "-jobId", jobId.ToString());

							Assert.True(run.Item1 == 0, run.Item2);
							var archive = Directory.GetFiles(store, "*.zip", SearchOption.AllDirectories);
							var texts = archive.SelectMany(ReadArchive).ToArray();
							Assert.Contains(texts, x => x.Contains(dumpText));
							Assert.Contains("beside the database", texts);
							var history = Assert.Single(channel.RunF(s => s.LoadJobExecHistory(0, 10, jobId)).GetValueOrThrow());
							Assert.Equal(JobStatus.Success, history.JobStatus);
							Assert.NotEmpty(channel.RunF(s => s.LoadChunkJobLogDetail(history.Id, 0, 100, MessageType.All)).GetValueOrThrow());
							Assert.Equal(new[] { database, "docs" }, channel.RunF(s => s.LoadJobObjects(history.Id)).GetValueOrThrow().JobObjects.Select(x => x.ObjectName).OrderBy(x => x != database));
							Assert.Contains("Subject: Job exec log subject: Success result, Chain.", Assert.Single(mail.Messages));
						}
					}

					service.Stop();
				}
			}
			finally
			{
				Directory.Delete(root, true);
			}
		}

		private static string[] ReadArchive(string path)
		{
			using (var zip = ZipFile.Read(path))
			{
				return zip.Entries.Where(x => !x.IsDirectory).Select(x =>
				{
					using (var stream = new MemoryStream())
					{
						x.ExtractWithPassword(stream, JobPassword);
						return System.Text.Encoding.UTF8.GetString(stream.ToArray());
					}
				}).ToArray();
			}
		}
	}
}
