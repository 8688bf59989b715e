using System;
using System.Data.SQLite;
using System.Linq;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using DorneDex.Destination.Provider.Data;
using Net.Tortevik.DorneDex.Context.Context.Data;
using Net.Tortevik.DorneDex.Job.Business.Common.Scheduler;
using Net.Tortevik.DorneDex.Job.Core;
using Net.Tortevik.DorneDex.Messages.Data.Job;
using Tortevik.SqlServerMeta;
using Xunit;
using ServerType = Tortevik.SqlServerMeta.ServerType;

namespace DorneDex.Tests.Service
{
	/// <summary>
	/// The jobs of the settings database as the service's kept-files cleanup, maintenance and client
	/// content handlers list and load them.
	/// </summary>
	[Collection("SettingsDatabase")]
	public class JobListTests : IDisposable
	{
		/// <summary>
		/// Each test gets a fresh settings database, and the collection keeps tests that use it
		/// from running in parallel.
		/// </summary>
		private readonly global::Tests.SettingsDatabaseFolder _settings = new global::Tests.SettingsDatabaseFolder("jobs");
		private readonly ContextHandler _handler;

		public JobListTests()
		{
			_handler = new ContextHandler(null, () => null);
			using (var db = new ContextDatabaseHandler(_handler))
			using (var connection = db.CreateDbConnection())
			using (var command = connection.CreateCommand())
			{
				// Seed data: one credentials row, a full backup job (global id 70, server type 4,
				// destinations 9 then 5), and a restore job with only a name and type. The restore
				// job's other columns stay null. The jobs get local ids 1 and 2 in insert order.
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
			_settings.Dispose();
		}

		[Fact]
		public void JobsAreListedInOrder_WithWhatTheCleanupsFilterOn()
		{
			using (var db = new ContextDatabaseHandler(_handler))
			{
				var jobs = db.Jobs.GetJobs();

				Assert.True(db.Jobs.HasJobs());

				// Jobs are listed in insert order, not by name.
				Assert.Equal(new[] { "backup", "restore" }, jobs.Select(x => x.Name));
				Assert.Equal(new[] { "backup", "restore" }, db.Jobs.LoadJobsData(false, false).Select(x => x.JobName));
				Assert.Equal(70, jobs[0].Id.GlobalId);
				Assert.Equal(ServerType.MySqlServer, jobs[0].ServerType);
				Assert.True(jobs[0].IsScheduled);
				Assert.Equal("a-oid", jobs[0].Oid);
				Assert.Equal(1, jobs[0].JobCredentialsLocalId);
				Assert.Equal((byte)3, jobs[1].JobType);
				// Unset columns come back as null, not zero.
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

				// The job is found by global id alone, with local id 0. Deleting it removes local
				// job 1, so the second delete finds nothing.
				Assert.True(db.Jobs.DeleteJob(new JobId(0, 70)));
				Assert.False(db.Jobs.DeleteJob(new JobId(1)));

				Assert.Equal(new[] { "restore" }, db.Jobs.GetJobs().Select(x => x.Name));
				Assert.Null(db.Jobs.LoadJobDataInfo(new JobId(1)));
				// The job's destinations and saved last results are deleted with it.
				Assert.Empty(db.ObjectBackup.GetLastObjectBackupResults(1, null, null, null, null));
			}
		}

		/// <summary>
		/// A short load leaves JobDestinations null, which the ?? turns into an empty string. A
		/// full load lists 9,5 in insert order.
		/// </summary>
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
				// An unknown id gives null rather than throwing.
				Assert.Null(db.Jobs.LoadJobDataInfo(new JobId(99), fullLoad));
			}
		}

		[Fact]
		public void ASavedJobLoadsBackWithItsScheduleAndCredentials_ASecondSaveReplacesIt()
		{
			using (var db = new ContextDatabaseHandler(_handler))
			using (var serializer = new XDataSerializer(true))
			{
				using (var connection = db.CreateDbConnection())
				using (var command = connection.CreateCommand())
				{
					// Saving a job refers to credentials only by id, so their content is written
					// to the seeded row directly.
					command.CommandText = "update [JobCredentials] set [JobCredentials] = @Value where [JobCredentialsId] = 1";
					command.Parameters.Add(new SQLiteParameter("@Value", serializer.Serialize(new JobCredentials { Domain = "d", UserName = "u", Password = "p" })));
					command.ExecuteNonQuery();
				}
				var job = new JobDataInfo
				{
					JobName = "saved", ServerType = ServerType.PostgreSql, JobType = 1, JobVersion = 2, JobInfo = "<JobInfo/>", IsScheduled = true,
					JobCredentialsId = new JobCredentialsId(1), ScheduleInfo = serializer.Serialize(new ScheduleInfo { Enabled = true }),
					JobDestinations = new[] { new JobDestinationDataInfo { DestinationId = new DestinationId(4), Ord = 1 }, new JobDestinationDataInfo { DestinationId = new DestinationId(8), Ord = 0 } },
					JobTriggers = new[] { new JobTriggerDataInfo { TriggerTypeId = 2, Ord = 1, TriggerSettings = "b" }, new JobTriggerDataInfo { TriggerTypeId = 2, TriggerSettings = "a" }, new JobTriggerDataInfo { TriggerTypeId = 5, TriggerSettings = "c" } },
				};

				var id = db.Jobs.SaveJob(job);
				// Saving the same object again updates its row. The id is unchanged, and the
				// destination list is replaced by the new one.
				job.JobName = "renamed";
				job.JobDestinations = new[] { new JobDestinationDataInfo { DestinationId = new DestinationId(4) } };
				Assert.Equal(id.LocalId, db.Jobs.SaveJob(job).LocalId);

				var loaded = db.Jobs.LoadJobDataInfo(new JobId(id.LocalId));
				Assert.Equal(new[] { "backup", "restore", "renamed" }, db.Jobs.GetJobs().Select(x => x.Name));
				Assert.Equal((ServerType.PostgreSql, 2, 1L, "4"), (loaded.ServerType, loaded.JobVersion, loaded.JobCredentialsId.LocalId, string.Join(",", loaded.JobDestinations.Select(x => x.DestinationId.LocalId))));
				Assert.Equal("u", db.Jobs.LoadJobCredentials(id).UserName);
				Assert.Equal(("a,b", 3), (string.Join(",", db.Jobs.LoadJobTriggers(id, 2).Select(x => x.TriggerSettings)), loaded.JobTriggers.Length));
				Assert.True(db.Jobs.LoadSchedule<ScheduleInfo>(id).ScheduleInfo.Enabled);
				// The seeded backup is flagged as scheduled but has no schedule stored, and it is
				// not listed.
				Assert.Equal(new[] { "renamed" }, db.Jobs.LoadSchedule<ScheduleInfo>().Select(x => x.JobInfo.Name));
				// Job 2 has no credentials id.
				Assert.Null(db.Jobs.LoadJobCredentials(new JobId(2)));
			}
		}

		[Fact]
		public void TheDesktopAppBuildsAJobPieceByPiece_EachSaveRaisesItsVersion_DestinationsKeepTheirOrderAndSettings()
		{
			using (var db = new ContextDatabaseHandler(_handler))
			{
				var id = db.Jobs.SaveJobMetaInfo(null, "new", Net.Tortevik.DorneDex.Job.Business.Common.Job.JobType.Backup);
				Assert.Equal(id, db.Jobs.SaveJobInfo(new JobId(id), "<JobInfo id='3'/>", Net.Tortevik.DorneDex.Job.Business.Common.Job.JobType.Backup));
				db.Jobs.SaveScheduleInfo(new JobId(id), "<ScheduleInfo/>", true);
				db.Jobs.SaveJobCredentials(new JobId(id), new JobCredentialsId(1));
				db.Jobs.SaveJobSysCredentials(new JobId(id), new SystemCredentials { UserName = "svc", Password = "plain-secret-9" });

				var job = db.Jobs.LoadJobDataInfo(new JobId(id));
				// Five saves gave version 5, so each save raised it by one.
				Assert.Equal(("new", 5, true, 1L), (job.JobName, job.JobVersion, job.IsScheduled, job.JobCredentialsId.LocalId));
				// This gives the info and id of the job saved most recently.
				Assert.Equal(("<JobInfo id='3'/>", id), db.Jobs.LoadLastJobInfo());
				Assert.Equal("plain-secret-9", db.Jobs.LoadJobSysCredentials(new JobId(id)).Password);
				// The stored column does not hold the password as plain text;
				// LoadJobSysCredentials gives it back.
				Assert.DoesNotContain("plain-secret-9", job.SystemCredentials);
				// A schedule for a job that does not exist throws rather than being dropped.
				Assert.Throws<InvalidOperationException>(() => db.Jobs.SaveScheduleInfo(new JobId(99), "<ScheduleInfo/>", true));

				db.Jobs.SaveJobDestination(new DestinationId(7), new JobId(id), "<Second/>", 1);
				db.Jobs.SaveJobDestination(new DestinationId(3), new JobId(id), "<Old/>", 0);
				db.Jobs.SaveJobDestination(new DestinationId(3), new JobId(id), "<First/>", 0);
				// Saving destination 3 again replaced its configuration. The list is ordered by
				// Ord, so 3 (Ord 0) comes before 7 even though it was saved later.
				Assert.Equal("3:<First/>,7:<Second/>", string.Join(",", db.Jobs.LoadJobDestinationDataInfos(new JobId(id)).Select(x => $"{x.DestinationId.LocalId}:{x.Configuration}")));
				Assert.True(db.Jobs.DeleteJobDestination(new JobId(id), new DestinationId(3)));
				Assert.False(db.Jobs.DeleteJobDestination(new JobId(id), new DestinationId(3)));
				Assert.Equal(new[] { "<Second/>" }, db.Jobs.LoadJobDestinationDataInfos(new JobId(id), new DestinationId(7)).Select(x => x.Configuration));

				var document = new System.Xml.XmlDocument();
				document.LoadXml("<Violations Count='2'/>");
				db.Jobs.SavePlanViolations(new JobId(id), new Net.Tortevik.DorneDex.Log.Trace.JobPlanViolationsInfo { JobPlanViolations = document.DocumentElement, ForbiddenDetails = "late" });
				Assert.Equal(("2", "late"), (db.Jobs.LoadPlanViolations(new JobId(id)).JobPlanViolations.GetAttribute("Count"), db.Jobs.LoadPlanViolations(new JobId(id)).ForbiddenDetails));
				Assert.Null(db.Jobs.LoadPlanViolations(new JobId(2)));

				var gmail = Net.Tortevik.DorneDex.Job.Business.Common.Email.EmailType.Gmail;
				db.Jobs.SaveEmailOauthToken(new JobId(id), new Net.Tortevik.DorneDex.Messages.Data.Job.Email.EmailOauthTokenInfo { AccessToken = "a1", RefreshToken = "r1" }, gmail);
				// Updating replaces only the access token; the refresh token from the first save
				// stays.
				Assert.True(db.Jobs.UpdateEmailOauthToken(new JobId(id), new Net.Tortevik.DorneDex.Messages.Data.Job.Email.EmailOauthTokenInfo { AccessToken = "a2" }));
				Assert.Equal(("a2", "r1"), (db.Jobs.LoadEmailOauthToken(new JobId(id), gmail).AccessToken, db.Jobs.LoadEmailOauthToken(new JobId(id), gmail).RefreshToken));
				db.Jobs.DeleteEmailOauthToken(new JobId(id));
				Assert.Null(db.Jobs.LoadEmailOauthToken(new JobId(id), gmail));
				// Once the token is deleted, an update finds no row and does not create one.
				Assert.False(db.Jobs.UpdateEmailOauthToken(new JobId(id), new Net.Tortevik.DorneDex.Messages.Data.Job.Email.EmailOauthTokenInfo { AccessToken = "a3" }));

				var slack = Net.Tortevik.DorneDex.Log.Notification.NotificationChannelType.Slack;
				var first = db.Jobs.SaveNotificationChannel(new Net.Tortevik.DorneDex.Log.Notification.NotificationChannelDataInfo { Name = "one", NotificationType = slack });
				var second = db.Jobs.SaveNotificationChannel(new Net.Tortevik.DorneDex.Log.Notification.NotificationChannelDataInfo { Name = "two", NotificationType = slack });
				db.Jobs.SaveJobNotificationChannel(first, new JobId(id), "on-fail");
				db.Jobs.SaveJobNotificationChannel(second, new JobId(id), "always");
				db.Jobs.DeleteJobNotificationChannel(new JobId(id), second);
				// The last-modified channel of a type is the one saved latest. Removing one link
				// leaves the other link and its settings.
				Assert.Equal(("two", "one", "on-fail"), (db.Jobs.LoadLastModifedNotificationChannelDataInfo((short)slack).Name, db.Jobs.LoadNotificationChannelDataInfo(first).Name, db.Jobs.LoadJobNotificationChannelDataInfos(new JobId(id)).Single().JobNotificationSettings));
			}
		}
	}
}
