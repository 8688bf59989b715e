using System;
using System.Globalization;
using System.Linq;
using DorneDex.Destination.Provider.Data;
using Net.Tortevik.DorneDex.Job.Core.RestoreJob.Helpers;
using Net.Tortevik.DorneDex.Job.Core.Triggers;
using Net.Tortevik.DorneDex.Job.Lic;
using Net.Tortevik.PRINORA.Defs.Lic;
using Net.Tortevik.DorneDex.Log.Backup;
using Net.Tortevik.DorneDex.Log.Core;
using Tortevik.NET.DorneDex.Job.MySql.impl;
using Xunit;

namespace Tests.Job
{
	/// <summary>
	/// The rules a job's triggers, restores and licence check rest on: the triggers a job's stored
	/// settings become, the chain of backups a restore point needs, and the licence check.
	/// </summary>
	public class JobRulesTests
	{
		[Fact]
		public void StoredRestoreTrigger_IsRebuiltForTheJob_AndAnUnknownTriggerTypeIsRefused()
		{
			var jobInfo = new MySqlJobInfo();
			var stored = new SqlDatabaseRestoreTrigger(jobInfo) { AgentId = 4, JobCredentialsId = 12, DestinationGlobalId = 70, Timeout = TimeSpan.FromHours(2) };
			stored.Databases.Add(new DatabaseMoveInfo { SourceDatabase = "crm", DestinationDatabase = "crm_test" });
			string settings;
			using (var serializer = new XDataSerializer(true))
				settings = serializer.Serialize(stored);

			var factory = jobInfo.CreateJobTriggersFactory();
			var trigger = Assert.IsType<SqlDatabaseRestoreTrigger>(factory.CreateJobTrigger(jobInfo, 9, 1, settings));

			// TriggerId comes from the argument 9; the other ids and the timeout come from the
			// stored settings.
			Assert.Equal((9L, 4, 12L, 70, TimeSpan.FromHours(2)), (trigger.TriggerId, trigger.AgentId, trigger.JobCredentialsId, trigger.DestinationGlobalId, trigger.Timeout.Value));
			Assert.Same(jobInfo, trigger.JobInfo);
			var database = Assert.Single(trigger.Databases);
			Assert.Equal(("crm", "crm_test"), (database.SourceDatabase, database.DestinationDatabase));
			// The same settings under trigger type 2 are refused.
			Assert.Throws<InvalidOperationException>(() => factory.CreateJobTrigger(jobInfo, 10, 2, settings));
		}

		/// <summary>
		/// Each letter stands for the ObjectType at the same index in Types.
		/// </summary>
		private const string Codes = "FDLIC";

		private static readonly ObjectType[] Types =
		{
			ObjectType.DatabaseFullBackup, ObjectType.DatabaseDifferentialBackup, ObjectType.DatabaseTransactionLogBackup,
			ObjectType.DatabaseIncBackup, ObjectType.DatabaseFullCopyOnlyBackup
		};

		private sealed class Point : RestoreJobHelper.IObjectBackupInfo
		{
			public ObjectType ObjectType { get; set; }
			public DateTime BackupAt { get; set; }
			/// <summary>
			/// ToString writes the same code and time, so a chain can be compared as text.
			/// </summary>
			public override string ToString() => Codes[Array.IndexOf(Types, ObjectType)] + BackupAt.ToString("H:mm", CultureInfo.InvariantCulture);
		}

		// "type hour:minute"; F full, D differential, L transaction log, I incremental, C copy-only full.
		private static Point Parse(string text) => new Point
		{
			ObjectType = Types[Codes.IndexOf(text[0])],
			BackupAt = DateTime.ParseExact(text.Substring(1), "H:mm", CultureInfo.InvariantCulture)
		};

		/// <summary>
		/// Each row gives the backups taken, the restore point, and the chain expected newest
		/// first. For example, D3:00 after F1:00 and F2:00 needs only F2:00, the newest full backup
		/// before it.
		/// </summary>
		[Theory]
		[InlineData("F1:00 D2:00 L2:30 D3:00", "L4:00", "L4:00 D3:00 D2:00 F1:00")]
		[InlineData("F1:00 F2:00 L2:30", "D3:00", "D3:00 F2:00")]
		[InlineData("F1:00 F2:00", "I3:00", "I3:00 F2:00")]
		[InlineData("F1:00 I2:00 F0:30", "L3:00", "L3:00 I2:00 F1:00")]
		[InlineData("F1:00", "F2:00", "F2:00")]
		[InlineData("F1:00", "C2:00", "C2:00")]
		public void RestorePoint_TakesTheBackupsItsChainNeeds_NewestFirst(string backups, string restorePoint, string chain)
		{
			var all = backups.Split(' ').Select(Parse).ToArray();

			var result = RestoreJobHelper.FindBackupsChain(Parse(restorePoint), all, new Logger());

			Assert.Equal(chain, string.Join(" ", result));
		}

		[Fact]
		public void RestorePoint_WithoutAFullBackupBeforeIt_IsRefused()
		{
			// Only a log and a differential come before the restore point and no full backup, so
			// there is no chain to build.
			var all = new[] { Parse("L1:00"), Parse("D2:00") };

			Assert.Throws<InvalidOperationException>(() => RestoreJobHelper.FindBackupsChain(Parse("L3:00"), all, new Logger()));
		}

		/// <summary>
		/// The licence feature tables are not in this build: no destination has a licence rule, so
		/// a job's licence check refuses it, whatever the licence.
		/// </summary>
		[Fact]
		public void LicenceCheck_RefusesAJob_WhoseDestinationHasNoLicenceRule()
		{
			var jobInfo = new MySqlJobInfo();
			jobInfo.Destinations.Add(new Net.Tortevik.DorneDex.Job.Business.Common.Destination.JobDestinationData
			{
				Configuration = new Net.Tortevik.DorneDex.Destination.Folder.FolderConfiguration { Path = "/backups" }
			});
			var runInfo = new Net.Tortevik.DorneDex.Job.Business.Common.Job.JobRunInfo(Net.Tortevik.DorneDex.Job.Business.Common.Job.RunMode.Manually,
				new Net.Tortevik.DorneDex.Job.Business.Common.Job.DbSqlBackupType('F'), null, false, false, null, null);

			// Even a Professional licence does not let a plain folder destination through.
			Assert.Throws<InvalidOperationException>(() => jobInfo.ValidateJobLic(runInfo, LicenseType.Professional, out _));
		}

		[Fact]
		public void AWorkingFolder_OnAMachineWithNoWindowsFolder_IsNoSystemFolder()
		{
			// This holds only where there is no Windows folder; asserting it first keeps the rest
			// from running elsewhere.
			Assert.Equal("", Environment.GetFolderPath(Environment.SpecialFolder.Windows));

			var folder = new Net.Tortevik.DorneDex.Job.Business.Common.Job.TempFolderInfo("/var/tmp");

			Assert.Equal((false, "/var/tmp"), (folder.IsSystem, folder.GetTempPath()));
		}
	}
}
