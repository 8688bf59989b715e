using System;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Context.Context.Data;
using Tortevik.SqlServerMeta;
using Xunit;

namespace DorneDex.Tests.Service
{
	/// <summary>
	/// The jobs of the settings database as the service's kept-files cleanup, maintenance and client
	/// content handlers list and load them.
	/// </summary>
	[Collection("SettingsDatabase")]
	public class JobListTests : IDisposable
	{
		private readonly string _folder = Path.Combine(Path.GetTempPath(), "dornedex-jobs-" + Guid.NewGuid().ToString("N"));
		private readonly ContextHandler _handler;

		public JobListTests()
		{
			DatabaseHandler.DatabaseFolder = _folder;
			_handler = new ContextHandler(null, () => null);
			using (var db = new ContextDatabaseHandler(_handler))
			using (var connection = db.CreateDbConnection())
			using (var command = connection.CreateCommand())
			{
				command.CommandText =
					"insert into [JobCredentials] ([Name]) values ('c');" +
					"insert into [Job] ([JobName], [JobGlobalId], [JobType], [ServerType], [IsScheduled], [JobCredentialsId], [JobInfo], [Version], [Oid]) values ('backup', 70, 1, 4, 1, 1, '<JobInfo/>', 3, 'a-oid');" +
					"insert into [Job] ([JobName], [JobType]) values ('restore', 3);" +
					"insert into [JobDestinations] ([JobId], [DestinationId]) values (1, 9), (1, 5);";
				command.ExecuteNonQuery();
			}
		}

		public void Dispose()
		{
			DatabaseHandler.DatabaseFolder = null;
			SQLiteConnection.ClearAllPools();
			try { Directory.Delete(_folder, true); } catch (IOException) { }
		}

		[Fact]
		public void JobsAreListedInOrder_WithWhatTheCleanupsFilterOn()
		{
			using (var db = new ContextDatabaseHandler(_handler))
			{
				var jobs = db.Jobs.GetJobs();

				Assert.True(db.Jobs.HasJobs());

				Assert.Equal(new[] { "backup", "restore" }, jobs.Select(x => x.Name));
				Assert.Equal(70, jobs[0].Id.GlobalId);
				Assert.Equal(ServerType.MySqlServer, jobs[0].ServerType);
				Assert.True(jobs[0].IsScheduled);
				Assert.Equal("a-oid", jobs[0].Oid);
				Assert.Equal(1, jobs[0].JobCredentialsLocalId);
				Assert.Equal((byte)3, jobs[1].JobType);
				Assert.Null(jobs[1].ServerType);
				Assert.Null(jobs[1].Oid);
			}
		}

		[Fact]
		public void ADeletedJobTakesItsDestinationsAndLastResultsAlong()
		{
			using (var db = new ContextDatabaseHandler(_handler))
			{
				db.Jobs.LoadJobShortInfo(new JobId(1));
				db.ObjectBackup.SaveLastBackupResult(new JobId(1), 'F', new Net.Tortevik.DorneDex.Log.Trace.BackupObjectResultInfo { ObjectName = "db1", IsSuccess = true });

				Assert.True(db.Jobs.DeleteJob(new JobId(0, 70)));
				Assert.False(db.Jobs.DeleteJob(new JobId(1)));

				Assert.Equal(new[] { "restore" }, db.Jobs.GetJobs().Select(x => x.Name));
				Assert.Null(db.Jobs.LoadJobDataInfo(new JobId(1)));
				Assert.Empty(db.ObjectBackup.GetLastObjectBackupResults(1, null, null, null, null));
			}
		}

		[Theory]
		[InlineData(false, "")]
		[InlineData(true, "9,5")]
		public void JobDataIsLoadedByLocalOrGlobalId_DestinationsOnlyOnAFullLoad(bool fullLoad, string destinations)
		{
			using (var db = new ContextDatabaseHandler(_handler))
			{
				var byGlobal = db.Jobs.LoadJobDataInfo(new JobId(0, 70), fullLoad);

				Assert.Equal("<JobInfo/>", byGlobal.JobInfo);
				Assert.Equal(3, byGlobal.JobVersion);
				Assert.Equal("a-oid", byGlobal.Oid);
				Assert.Equal(destinations, string.Join(",", byGlobal.JobDestinations?.Select(x => x.DestinationId.LocalId) ?? new int[0]));
				Assert.Equal("restore", db.Jobs.LoadJobShortInfo(new JobId(2)).Name);
				Assert.Null(db.Jobs.LoadJobDataInfo(new JobId(99), fullLoad));
			}
		}
	}
}
