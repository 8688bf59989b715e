/*
 * Saves a MySQL job over the desktop channel of a service and channel shared through the class
 * fixture, runs it three times from the command line with rows inserted between runs, then reads
 * back every BinLog archive in the destination folder. The job is saved, loaded and saved back
 * first; the runs must go full, then incremental, then incremental, because each incremental takes
 * the logs written since the run before it. ReadArchive joins an archive's file entries into one
 * text so a statement can be searched across them.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using DorneDex.Tests.Service;
using Ionic.Zip;
using Net.Tortevik.PRINORA.Context.ChannelToService;
using Net.Tortevik.PRINORA.Context.Model.Common;
using PRINORA.Channel.Contract.DataContract;
using PRINORA.Channel.Contract.DataContract.Credentials;
using PRINORA.Channel.Contract.DataContract.Destination;
using PRINORA.Channel.Contract.DataContract.Destination.Folder;
using PRINORA.Channel.Contract.DataContract.Enum;
using PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption.MySql;
using PRINORA.Channel.Contract.DataContract.JobInfo.DatabaseBackup;
using PRINORA.Channel.Contract.DataContract.JobInfo.Email;
using PRINORA.Channel.Contract.DataContract.ScheduleInfo;
using Tests.Desktop;
using Tests.MySql;
using Tortevik.SqlServerMeta;
using BackupType = PRINORA.Channel.Contract.DataContract.BackupType;
using JobStatus = PRINORA.Channel.Contract.DataContract.Enum.JobStatus;
using Xunit;

namespace Tests.Job
{
	/// <summary>
	/// A MySQL job's chain of runs, saved over the desktop channel (its mail told for incremental
	/// runs) and run from the command line behind the signature check: a full run, then two
	/// incremental ones (-backupType Incremental), the job saved unchanged before each. Each
	/// incremental archive holds only the binary logs written since the run before it, under a name
	/// of its own, and the server keeps its logs.
	/// </summary>
	public class MySqlIncrementalChainTests : IClassFixture<MariaDbServer>, IClassFixture<DesktopServiceFixture>
	{
		private readonly MariaDbServer _maria;
		private readonly DesktopServiceFixture _fixture;

		public MySqlIncrementalChainTests(MariaDbServer maria, DesktopServiceFixture fixture)
		{
			_maria = maria;
			_fixture = fixture;
		}

		[MariaDbFact]
		public void TheSecondIncrementalRun_TakesOnlyTheLogsAfterTheFirst_AndTheServerKeepsItsLogs()
		{
			_maria.Sql("CREATE DATABASE incchain; CREATE TABLE incchain.items (id INT PRIMARY KEY);");
			// A folder of its own per run, named from the first eight hex digits of a new GUID; it
			// is both the destination and the parent of the job's temp folder.
			var store = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "dornedex-inc-" + Guid.NewGuid().ToString("N").Substring(0, 8))).FullName;
			var service = _fixture.Service;
			var channel = _fixture.Channel;
			// The service's output becomes the failure message if the service does not come
			// online.
			Assert.True(_fixture.WaitOnline(), service.Output);
			var credentials = channel.RunF(s => s.SaveCredentials(new LocalMySqlCredentialsInfo
			{
				Name = "MariaDB", ServerType = ServerType.MySqlServer, HostName = "127.0.0.1", MySqlPort = _maria.Port,
				UserName = MariaDbServer.User, Password = MariaDbServer.Password, PathToBinFolder = _maria.Tools, Timeout = 60
			})).GetValueOrThrow();
			var job = channel.RunF(s => s.LoadLastJobInfo()).GetValueOrThrow();
			job.BackupOptionsInfo = channel.RunF(s => s.GetDefaultBackupOptions(credentials.ServerType)).GetValueOrThrow();
			((MySqlBackupOptionsInfo)job.BackupOptionsInfo).SqlColumnStatistics = null;
			job.DataBackupInfo = new DataBackupInfo { DataBases = new[] { new DbInfo { Name = "incchain" } } };
			// Only incremental runs are listed as success types, and the assert after loading
			// checks that this list survives the save.
			job.EmailInfo = new EmailInfo { Success = "me@localhost", SuccessBackupTypes = new[] { BackupType.Inc } };
			var destination = (JobDestinationFolderInfo)channel.RunF(s => s.LoadDefaultDestinationSettings(0, DestinationType.Folder, null)).GetValueOrThrow();
			destination.FolderDestinationSettingsInfo.Path = store;
			var jobId = channel.RunF(s => s.SaveFullJob(new JobMetaInfo { Name = "Inc", JobType = JobType.Backup }, credentials, job,
				new ScheduleInfo { StartAt = DateTime.UtcNow }, new BaseJobDestintionInfo[] { destination }, null,
				new JobCommonSettingsInfo { TempFolder = Path.Combine(store, "temp") })).GetValueOrThrow();
			var loaded = (JobSettingInfo)channel.RunF(s => s.LoadJobSettings(jobId)).GetValueOrThrow();
			Assert.Equal(new[] { BackupType.Inc }, loaded.JobInfo.EmailInfo.SuccessBackupTypes);
			channel.RunF(s => s.SaveBackupJobInfo(jobId, loaded.JobInfo)).GetValueOrThrow();

			// The first run passes no -backupType; Item1 is the exit code and Item2 is shown if it
			// is not zero.
			var full = service.RunCommandLine("-runJob", "-jobId", jobId.ToString());
			Assert.True(full.Item1 == 0, full.Item2);
			// Saved unchanged, as the job page saves it, before each incremental run: the chain goes on.
			channel.RunF(s => s.SaveBackupJobInfo(jobId, loaded.JobInfo)).GetValueOrThrow();
			_maria.Sql("INSERT INTO incchain.items VALUES (101);");
			// Row 101 was inserted after the full run, so it can only land in the first
			// incremental's logs.
			var first = service.RunCommandLine("-runJob", "-jobId", jobId.ToString(), "-backupType", "Incremental");
			Assert.True(first.Item1 == 0, first.Item2);
			// An archive's name has the run's minute.
			for (var minute = DateTime.Now.Minute; DateTime.Now.Minute == minute;)
				Thread.Sleep(1000);
			// Row 202 is inserted only after the first incremental run and the wait for the next
			// minute, so it belongs to the second run alone.
			_maria.Sql("INSERT INTO incchain.items VALUES (202);");
			channel.RunF(s => s.SaveBackupJobInfo(jobId, loaded.JobInfo)).GetValueOrThrow();
			var second = service.RunCommandLine("-runJob", "-jobId", jobId.ToString(), "-backupType", "Incremental");
			Assert.True(second.Item1 == 0, second.Item2);

			// The paths are sorted by name and taken as run order: index 0 is expected to be the
			// first incremental run, index 1 the second.
			var archives = Directory.GetFiles(store, "BinLog*", SearchOption.AllDirectories).OrderBy(x => x).Select(ReadArchive).ToArray();
			Assert.Equal(2, archives.Length);
			Assert.Contains("VALUES (101)", archives[0]);
			Assert.DoesNotContain("VALUES (202)", archives[0]);
			Assert.Contains("VALUES (202)", archives[1]);
			Assert.DoesNotContain("VALUES (101)", archives[1]);
			// Each log that SHOW BINARY LOGS lists, its first tab-separated column, is read with
			// SHOW BINLOG EVENTS: the server must still hold every log the runs took.
			foreach (var log in _maria.Sql("SHOW BINARY LOGS;").Split('\n').Where(x => x.Length > 0).Select(x => x.Split('\t')[0]))
				_maria.Sql($"SHOW BINLOG EVENTS IN '{log}';");
			var history = channel.RunF(s => s.LoadJobExecHistory(0, 10, jobId)).GetValueOrThrow();
			// Three history entries: the full run and the two incremental runs.
			Assert.Equal(3, history.Length);
			Assert.All(history, x => Assert.Equal(JobStatus.Success, x.JobStatus));
			Directory.Delete(store, true);
		}

		/// <summary>The archive's files, one text (the binary logs' statements stand in them as they were written).</summary>
		private static string ReadArchive(string path)
		{
			using (var zip = ZipFile.Read(path))
			{
				// Directory entries are skipped; the files' texts are joined in entry order.
				return string.Concat(zip.Entries.Where(x => !x.IsDirectory).Select(x =>
				{
					using (var stream = new MemoryStream())
					{
						x.Extract(stream);
						// The bytes are decoded as ASCII, which is enough to find the plain INSERT
						// statements.
						return Encoding.ASCII.GetString(stream.ToArray());
					}
				}));
			}
		}
	}
}
