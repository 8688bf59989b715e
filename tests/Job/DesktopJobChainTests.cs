using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using DorneDex.Stubs.GoogleDrive;
using DorneDex.Stubs.WebService;
using DorneDex.Tests.Service;
using Ionic.Zip;
using Net.Tortevik.Client.GoogleDrive.Business;
using Net.Tortevik.DorneDex.Tools.Wcf;
using Newtonsoft.Json.Linq;
using Net.Tortevik.PRINORA.Context.ChannelToService;
using Net.Tortevik.PRINORA.Context.Model.Common;
using PRINORA.Channel.Contract.DataContract;
using PRINORA.Channel.Contract.DataContract.Credentials;
using PRINORA.Channel.Contract.DataContract.Destination;
using PRINORA.Channel.Contract.DataContract.Destination.Folder;
using PRINORA.Channel.Contract.DataContract.Destination.GoogleDrive;
using PRINORA.Channel.Contract.DataContract.Enum;
using PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption.MySql;
using PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption.PostgreSql;
using PRINORA.Channel.Contract.DataContract.JobInfo.Compression;
using CompressionMethod = PRINORA.Channel.Contract.DataContract.JobInfo.Compression.CompressionMethod;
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
	/// settings loaded and saved back), a job of one database and a folder, encrypted with AES-256; then the
	/// command line's run (-runJob -jobId N) stores one archive (the MySQL job's by the 7-Zip engine)
	/// in the destination's folder that opens only with the job's password, still AES-256, and holds the dump and
	/// the folder's file, and the run shows in the job's history with its log. Likewise to Google Drive
	/// (its stand-in), a destination the app adds to the saved job (LoadDefaultDestinationSettings,
	/// SaveDestinationSettings with the account's token): the run takes its token from the service's
	/// OAuth2 source, which renews it, and the archive is read back through the Drive API. Each run's
	/// objects are listed once, and its end mail reaches an SMTP server on loopback.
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
		public void AMySqlJob_SavedOverTheDesktopChannel_RunsBy7ZipToAnEncryptedArchiveInItsFolder()
		{
			_maria.Sql("CREATE DATABASE chain; CREATE TABLE chain.items (id INT PRIMARY KEY); INSERT INTO chain.items VALUES (7);");
			RunChain(new LocalMySqlCredentialsInfo
			{
				Name = "MariaDB", ServerType = ServerType.MySqlServer, HostName = "127.0.0.1", MySqlPort = _maria.Port,
				UserName = MariaDbServer.User, Password = MariaDbServer.Password, PathToBinFolder = _maria.Tools, Timeout = 60
			}, "chain", "CREATE TABLE `items`", CompressionMethod.StandardZip);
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
			}, "chain", "items", CompressionMethod.Tortevik);
		}

		[MariaDbFact]
		public void AMySqlJob_ToGoogleDrive_RunsWithTheTokenOfTheServicesOAuth2Source()
		{
			_maria.Sql("CREATE DATABASE chaindrive; CREATE TABLE chaindrive.items (id INT PRIMARY KEY);");
			using (var drive = new DriveStandIn())
			{
				Environment.SetEnvironmentVariable(DriveClient.ApiUrlVariable, drive.Url);
				Environment.SetEnvironmentVariable(DriveClient.TokenUrlVariable, drive.TokenUrl);
				try
				{
					RunChain(new LocalMySqlCredentialsInfo
					{
						Name = "MariaDB", ServerType = ServerType.MySqlServer, HostName = "127.0.0.1", MySqlPort = _maria.Port,
						UserName = MariaDbServer.User, Password = MariaDbServer.Password, PathToBinFolder = _maria.Tools, Timeout = 60
					}, "chaindrive", "CREATE TABLE `items`", CompressionMethod.Tortevik, drive);
					Assert.Equal(1, drive.Renewals);
				}
				finally
				{
					Environment.SetEnvironmentVariable(DriveClient.ApiUrlVariable, null);
					Environment.SetEnvironmentVariable(DriveClient.TokenUrlVariable, null);
				}
			}
		}

		/// <param name="drive">The job's destination is this Google Drive, else a folder.</param>
		private static void RunChain(CredentialsShortInfo credentials, string database, string dumpText, CompressionMethod method, DriveStandIn drive = null)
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
							job.CompressionInfo.EncryptionMethod = EncryptionMethod.Aes256;
							job.CompressionInfo.CompressionMethod = method;
							job.EmailInfo = new EmailInfo { Enabled = true, Success = "me@localhost", SuccessBackupTypes = new[] { PRINORA.Channel.Contract.DataContract.BackupType.Full }, EmailAdvancedSettingsInfo = new EmailAdvancedSettingsInfo
								{ EmailType = EmailType.Custom, FromEmail = "agent@localhost", SmtpMailServer = "127.0.0.1", PortMailServer = mail.Port } };
							var destination = (JobDestinationFolderInfo)channel.RunF(s => s.LoadDefaultDestinationSettings(0, DestinationType.Folder, null)).GetValueOrThrow();
							destination.FolderDestinationSettingsInfo.Path = store;
							var jobId = channel.RunF(s => s.SaveFullJob(new JobMetaInfo { Name = "Chain", JobType = JobType.Backup }, saved, job,
								new ScheduleInfo { StartAt = DateTime.UtcNow }, drive == null ? new BaseJobDestintionInfo[] { destination } : new BaseJobDestintionInfo[0], null,
								new JobCommonSettingsInfo { TempFolder = Path.Combine(root, "temp") })).GetValueOrThrow();
							var loaded = (JobSettingInfo)channel.RunF(s => s.LoadJobSettings(jobId)).GetValueOrThrow();
							Assert.Equal(EncryptionMethod.Aes256, loaded.JobInfo.CompressionInfo.EncryptionMethod);
							channel.RunF(s => s.SaveBackupJobInfo(jobId, loaded.JobInfo)).GetValueOrThrow();
							if (drive != null)
							{
								var cloud = (JobDestinationGoogleDriveInfo)channel.RunF(s => s.LoadDefaultDestinationSettings(jobId, DestinationType.GoogleDrive, null)).GetValueOrThrow();
								cloud.JobId = jobId;
								cloud.ConfigurationName = "Drive";
								cloud.JobDestinationSettings.Path = "backups";
								// The token as the sign-in gave it; it has expired by the run.
								cloud.GoogleDriveAccessInfo = new TokenInfo { AccessToken = drive.IssueToken(), RefreshToken = drive.IssueRefreshToken(), ExpiresAt = DateTime.UtcNow.AddHours(1), DislayName = "Drive user", Version = 3 };
								channel.RunF(s => s.SaveDestinationSettings(DestinationType.GoogleDrive, cloud)).GetValueOrThrow();
								drive.ExpireTokens();
							}

							var run = service.RunCommandLine("-runJob", "-jobId", jobId.ToString());

							Assert.True(run.Item1 == 0, run.Item2);
							if (drive != null)
								Download(drive, store);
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

		/// <summary>The drive's archives, read through its API into the folder.</summary>
		private static void Download(DriveStandIn drive, string folder)
		{
			using (var web = new System.Net.WebClient())
			{
				var token = "Bearer " + drive.IssueToken();
				web.Headers["Authorization"] = token;
				foreach (var item in JObject.Parse(web.DownloadString(drive.Url + "/drive/v2/files"))["items"].Where(x => ((string)x["title"]).EndsWith(".zip")))
				{
					web.Headers["Authorization"] = token;
					web.DownloadFile(drive.Url + "/drive/v2/files/" + item["id"] + "?alt=media", Path.Combine(folder, (string)item["title"]));
				}
			}
		}

		private static string[] ReadArchive(string path)
		{
			using (var zip = ZipFile.Read(path))
			{
				return zip.Entries.Where(x => !x.IsDirectory).Select(x =>
				{
					Assert.Equal(EncryptionAlgorithm.WinZipAes256, x.Encryption);
					Assert.ThrowsAny<Exception>(() => x.ExtractWithPassword(Stream.Null, "wrong"));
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
