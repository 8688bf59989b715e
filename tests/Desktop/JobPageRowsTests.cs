using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Net.Tortevik.PRINORA.Context.Model.Common;
using Net.Tortevik.PRINORA.Context.Model.Job;
using Net.Tortevik.PRINORA.Context.Model.Job.Common;
using Net.Tortevik.PRINORA.Context.Model.Job.JobInfo.BackupOption;
using Net.Tortevik.PRINORA.Context.Model.Job.JobInfo.Scripts;
using Net.Tortevik.PRINORA.Context.Model.Job.Schedule;
using PRINORA.Channel.Contract.DataContract;
using PRINORA.Channel.Contract.DataContract.Credentials;
using PRINORA.Channel.Contract.DataContract.Destination;
using PRINORA.Channel.Contract.DataContract.Destination.Folder;
using PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption.MySql;
using PRINORA.Channel.Contract.DataContract.JobInfo.DatabaseBackup;
using PRINORA.Channel.Contract.DataContract.ScheduleInfo;
using Tests.MySql;
using ServerType = Tortevik.SqlServerMeta.ServerType;
using Xunit;
using CompressionMethod = Net.Tortevik.PRINORA.Context.Model.Job.JobInfo.Compression.CompressionMethod;
using DestinationType = PRINORA.Channel.Contract.DataContract.Enum.DestinationType;
using EncryptionMethod = PRINORA.Channel.Contract.DataContract.JobInfo.Compression.EncryptionMethod;
using JobType = PRINORA.Channel.Contract.DataContract.Enum.JobType;

namespace Tests.Desktop
{
	/// <summary>The job page's schedule, scripts, encryption, compression, backup options and temporary folder rows, over the desktop channel.</summary>
	public class JobPageRowsTests : IClassFixture<DesktopServiceFixture>, IClassFixture<MariaDbServer>
	{
		private readonly DesktopServiceFixture _fixture;
		private readonly MariaDbServer _maria;

		public JobPageRowsTests(DesktopServiceFixture fixture, MariaDbServer maria)
		{
			_fixture = fixture;
			_maria = maria;
		}

		/// <summary>
		/// Reloads the list before opening, so the job is read back from the service and not from
		/// the models this test edited. Single throws if the id is missing or listed twice.
		/// </summary>
		private BaseJobSettingsModel Reopen(JobItemsModel jobs, int jobId)
		{
			jobs.LoadJobItemsCommand.Execute();
			jobs.LoadJobSettingsCommand.Execute(jobs.Jobs.Single(x => x.JobId == jobId));
			return jobs.OpenedJob;
		}

		/// <summary>As SqlJobScheduleControl's window edits a copy: on, from tomorrow, a full backup each day on work days; saved on OK.</summary>
		private static void ScheduleDaily(BaseJobSettingsModel job)
		{
			// The changes go to a clone and reach the job only when it is assigned back and saved,
			// as with the window's OK.
			var copy = (ScheduleInfoModel)job.ScheduleInfo.Clone();
			copy.IsEnabled = true;
			// Tomorrow at 03:00. AssertDaily builds the same value from DateTime.Today, so a run
			// that crosses midnight between the two fails.
			copy.StartAt = DateTime.Today.AddDays(1).AddHours(3);
			copy.BackupInfos.BackupInfos.Single(x => x.BackupType == BackupType.Full).IsEnabled = true;
			// 24 hours is the interval AssertDaily expects from the one enabled kind.
			copy.BackupInfos.BackupInfos.Single(x => x.BackupType == BackupType.Full).Hours = 24;
			var days = copy.BusinessDays;
			days.Monday = days.Tuesday = days.Wednesday = days.Thursday = days.Friday = true;
			job.ScheduleInfo = copy;
			job.ScheduleInfo.SaveScheduleCommand.Execute(null);
		}

		private static void AssertDaily(BaseJobSettingsModel job)
		{
			Assert.True(job.ScheduleInfo.IsEnabled);
			Assert.Equal(DateTime.Today.AddDays(1).AddHours(3), job.ScheduleInfo.StartAt);
			// Assert.Single also fails if the schedule enables any kind other than Full.
			Assert.Equal(TimeSpan.FromHours(24), Assert.Single(job.ScheduleInfo.BackupInfos.BackupInfos, x => x.IsEnabled).Interval);
			Assert.True(job.ScheduleInfo.BusinessDays.Friday && !job.ScheduleInfo.BusinessDays.Sunday);
		}

		[MariaDbFact]
		public void AMySqlJobsRows_AreSavedLoadedBack_AndItsRunMakesAnArchiveOnlyItsPasswordOpens()
		{
			Assert.True(_fixture.WaitOnline(), _fixture.Service.Output);
			_maria.Sql("CREATE DATABASE rows_db; CREATE TABLE rows_db.items (id INT PRIMARY KEY);");
			// An 8-character random folder keeps runs from sharing files. The finally removes the
			// whole of it.
			var root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "dornedex-rows-" + Guid.NewGuid().ToString("N").Substring(0, 8))).FullName;
			var store = Directory.CreateDirectory(Path.Combine(root, "store")).FullName;
			var temp = Directory.CreateDirectory(Path.Combine(root, "temp")).FullName;
			var channel = _fixture.Channel;
			try
			{
				// A job with its connection, database and a folder destination, made as the chain test makes one.
				var credentials = channel.RunF(s => s.SaveCredentials(new LocalMySqlCredentialsInfo { Name = "MariaDB", ServerType = ServerType.MySqlServer, HostName = "127.0.0.1", MySqlPort = _maria.Port,
					UserName = MariaDbServer.User, Password = MariaDbServer.Password, PathToBinFolder = _maria.Tools, Timeout = 60 })).GetValueOrThrow();
				var info = channel.RunF(s => s.LoadLastJobInfo()).GetValueOrThrow();
				info.BackupOptionsInfo = channel.RunF(s => s.GetDefaultBackupOptions(ServerType.MySqlServer)).GetValueOrThrow();
				((MySqlBackupOptionsInfo)info.BackupOptionsInfo).SqlColumnStatistics = null; // MariaDB's mysqldump has no --column-statistics
				info.DataBackupInfo = new DataBackupInfo { DataBases = new[] { new DbInfo { Name = "rows_db" } } };
				var destination = (JobDestinationFolderInfo)channel.RunF(s => s.LoadDefaultDestinationSettings(0, DestinationType.Folder, null)).GetValueOrThrow();
				destination.FolderDestinationSettingsInfo.Path = store;
				var jobId = channel.RunF(s => s.SaveFullJob(new JobMetaInfo { Name = "rows", JobType = JobType.Backup }, credentials, info,
					new ScheduleInfo { StartAt = DateTime.UtcNow }, new BaseJobDestintionInfo[] { destination }, null, new JobCommonSettingsInfo { TempFolder = Path.GetTempPath() })).GetValueOrThrow();
				var jobs = new JobItemsModel(channel);
				var job = (BackupJobSettingsModel)Reopen(jobs, jobId);

				ScheduleDaily(job);
				// The rows as the page binds them: encryption (the password from its window), compression, the MySQL options' window, a script.
				var compression = job.JobInfo.CompressionInfo;
				compression.IsEncryptionEnabled = true;
				compression.EncryptionMethod = EnumModel<EncryptionMethod>.GetInstanse(EncryptionMethod.Aes256);
				compression.Password = "rows pw";
				compression.CompressionMethod = EnumModel<CompressionMethod>.GetInstanse(CompressionMethod.Max);
				// The options window edits a clone, which takes effect only when it is assigned
				// back.
				var options = (MySqlBackupOptionsModel)job.JobInfo.BackupOptions.Clone();
				options.SqlDropTable = false;
				job.JobInfo.BackupOptions = options;
				job.JobInfo.ScriptsInfo.IsEnabled = true;
				// Add returns the new script row. It is cloned, edited and put back with Replace,
				// as the script window does.
				var edited = (ScriptInfoModel)job.JobInfo.ScriptsInfo.Add(ScriptExecType.BeforeExecution, string.Empty).Clone();
				edited.Script = "echo before the backup";
				job.JobInfo.ScriptsInfo.Replace(edited);
				// This saves the compression, options and script rows. The schedule was already
				// saved by its own command.
				job.JobInfo.SaveJobInfoCommand.Execute();
				// Common settings are not part of the job. A separate model loads, edits and saves
				// them.
				var common = new JobCommonSettingsModel(channel);
				common.LoadJobCommonSettingsCommand.Execute();
				common.TempFolder = temp;
				common.SaveJobCommonSettingsCommand.Execute();

				var loaded = (BackupJobSettingsModel)Reopen(jobs, jobId);
				AssertDaily(loaded);
				Assert.True(loaded.JobInfo.CompressionInfo.IsEncryptionEnabled);
				Assert.Equal(EncryptionMethod.Aes256, loaded.JobInfo.CompressionInfo.EncryptionMethod.Value);
				Assert.Equal("rows pw", loaded.JobInfo.CompressionInfo.Password);
				Assert.Equal(CompressionMethod.Max, loaded.JobInfo.CompressionInfo.CompressionMethod.Value);
				Assert.False(((MySqlBackupOptionsModel)loaded.JobInfo.BackupOptions).SqlDropTable);
				Assert.True(loaded.JobInfo.ScriptsInfo.IsEnabled);
				Assert.Equal(edited.Script, Assert.Single(loaded.JobInfo.ScriptsInfo.Before).Script);
				// A fresh model, so the temp folder is read from the service and not from the one
				// just saved.
				var commonBack = new JobCommonSettingsModel(channel);
				commonBack.LoadJobCommonSettingsCommand.Execute();
				Assert.Equal(temp, commonBack.TempFolder);

				// The page's scripts are Windows command lines (cmd.exe), which do not start here (README, "Job scripts"): the run goes without them.
				loaded.JobInfo.ScriptsInfo.IsEnabled = false;
				loaded.JobInfo.SaveJobInfoCommand.Execute();
				// The job runs in a separate service process. Item1 is its exit code and Item2 its
				// output.
				var run = _fixture.Service.RunCommandLine("-runJob", "-jobId", jobId.ToString());
				Assert.True(run.Item1 == 0, run.Item2);
				// Exactly one .7z archive must exist, searched in subfolders of the store.
				var archive = Assert.Single(Directory.GetFiles(store, "*.7z", SearchOption.AllDirectories));
				// A wrong password must make the archive test fail with a non-zero exit code.
				Assert.NotEqual(0, SevenZip("t -pwrong \"" + archive + "\"").Item1);
				// -so writes the extracted dump to standard output, so its text ends up in Item2.
				var dump = SevenZip("x -so -p\"rows pw\" \"" + archive + "\"");
				Assert.True(dump.Item1 == 0, dump.Item2);
				Assert.Contains("CREATE TABLE `items`", dump.Item2);
				// SqlDropTable set to false must leave no DROP TABLE in the dump.
				Assert.DoesNotContain("DROP TABLE", dump.Item2);
			}
			finally
			{
				Directory.Delete(root, true);
			}
		}

		/// <summary>
		/// A maintenance job made from its meta info alone has the same schedule row as a backup
		/// job.
		/// </summary>
		[Fact]
		public void AMaintenanceJobsSchedule_IsSetAndLoadedBack()
		{
			Assert.True(_fixture.WaitOnline(), _fixture.Service.Output);
			var jobId = _fixture.Channel.RunF(s => s.SaveJobMetaInfo(null, new JobMetaInfo { Name = "upkeep", JobType = JobType.Maintenance })).GetValueOrThrow();
			var jobs = new JobItemsModel(_fixture.Channel);
			var job = Assert.IsType<MaintenanceJobSettingsModel>(Reopen(jobs, jobId));

			ScheduleDaily(job);

			AssertDaily(Reopen(jobs, jobId));
		}

		/// <summary>
		/// Runs 7z from PATH. The output is all of standard output followed by all of standard
		/// error, not interleaved.
		/// </summary>
		private static Tuple<int, string> SevenZip(string args)
		{
			var psi = new ProcessStartInfo("7z", args) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
			using (var process = Process.Start(psi))
			{
				var output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
				process.WaitForExit();
				return Tuple.Create(process.ExitCode, output);
			}
		}
	}
}
