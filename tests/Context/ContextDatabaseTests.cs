using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Transactions;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Context.Context.Data;
using Net.Tortevik.DorneDex.Context.Context.Data.Validation;
using Net.Tortevik.DorneDex.Defs.Model;
using Net.Tortevik.DorneDex.Messages.Data.Common;
using Net.Tortevik.DorneDex.Messages.Data.Destination;
using Net.Tortevik.DorneDex.Messages.Data.Entities;
using Net.Tortevik.DorneDex.Log.ClientContent;
using Net.Tortevik.DorneDex.Log.ClientContent.Credentials;
using Tortevik.SqlServerMeta;
using Xunit;

namespace Tests.Context
{
	/// <summary>
	/// The settings (context) database of the service, in a folder of its own, through the
	/// handlers as the service calls them.
	/// </summary>
	[Collection("SettingsDatabase")]
	public class ContextDatabaseTests : IDisposable
	{
		private readonly SettingsDatabaseFolder _settings = new SettingsDatabaseFolder("context");
		private readonly ContextHandler _handler;

		public ContextDatabaseTests()
		{
			_handler = new ContextHandler(null, () => null);
		}

		public void Dispose()
		{
			_settings.Dispose();
		}

		private string DatabaseFile => Path.Combine(_settings.Path, ContextDatabaseHandler.ContextDatabaseFileName);

		private void Execute(string sql)
		{
			using (var connection = new SQLiteConnection("Data Source=" + DatabaseFile + ";Enlist=False"))
			{
				using (new TransactionScope(TransactionScopeOption.Suppress))
				{
					connection.Open();
				}

				using (var command = connection.CreateCommand())
				{
					command.CommandText = sql;
					command.ExecuteNonQuery();
				}
			}
		}

		private object Scalar(string sql)
		{
			using (var connection = new SQLiteConnection("Data Source=" + DatabaseFile + ";Enlist=False"))
			{
				using (new TransactionScope(TransactionScopeOption.Suppress))
				{
					connection.Open();
				}

				using (var command = connection.CreateCommand())
				{
					command.CommandText = sql;
					return command.ExecuteScalar();
				}
			}
		}

		[Fact]
		public void FirstOpen_CreatesTheDatabaseWithNoProcessUpdateToRun_AndTheProcessVersionRoundTrips()
		{
			using (var db = new ContextDatabaseHandler(_handler))
			{
				Assert.Equal(38, db.LoadProcessVersion());
				db.SaveProcessVersion(34);
			}

			using (var db = new ContextDatabaseHandler(_handler))
			{
				Assert.Equal(34, db.LoadProcessVersion());
			}

			Assert.True(File.Exists(DatabaseFile));
			Assert.Equal(38L, Scalar("select [Version] from [DbVersion] where [Id] = 1"));
		}

		[Theory]
		[InlineData(33, true)]
		[InlineData(40, false)]
		public void OpeningAnExistingDatabase_RaisesAnOlderVersion_AndRefusesANewerOne(int storedVersion, bool opens)
		{
			Directory.CreateDirectory(_settings.Path);
			Execute("create table [DbVersion] ([Id] integer not null primary key, [Version] integer not null, [ProcessVersion] integer not null);" +
				$"insert into [DbVersion] values (1, {storedVersion}, 5)");

			using (var db = new ContextDatabaseHandler(_handler))
			{
				if (opens)
				{
					Assert.Equal(5, db.LoadProcessVersion());
					Assert.Equal(38L, Scalar("select [Version] from [DbVersion] where [Id] = 1"));
				}
				else
				{
					Assert.Throws<InvalidOperationException>(() => db.LoadProcessVersion());
					Assert.Equal((long)storedVersion, Scalar("select [Version] from [DbVersion] where [Id] = 1"));
				}
			}
		}

		[Fact]
		public void JobCredentials_AreSavedLoadedAndDeleted()
		{
			JobCredentialsId id;
			using (var db = new ContextDatabaseHandler(_handler))
			{
				id = db.ClientContent.SaveJobCredentials(new LocalSqlJobCredentialsInfo
				{
					Name = "sql-host",
					ServerType = ServerType.LocalSqlServer,
					Version = 3,
					SqlConnection = "<ConnectionInfo />"
				});
			}

			using (var db = new ContextDatabaseHandler(_handler))
			{
				var loaded = db.ClientContent.LoadJobCredentialsInfo(id);
				Assert.Equal("sql-host", loaded.Name);
				Assert.Equal(3, loaded.Version);
				Assert.False(string.IsNullOrEmpty(loaded.Oid));

				db.ClientContent.DeleteJobCredentials(id);
				Assert.Null(db.ClientContent.LoadJobCredentialsInfo(id).Name);
			}
		}

		[Fact]
		public void AJobLinkedToAConnection_TakesTheConnectionsServerType()
		{
			using (var db = new ContextDatabaseHandler(_handler))
			{
				var connection = db.ClientContent.SaveJobCredentials(new LocalSqlJobCredentialsInfo { Name = "maria", ServerType = ServerType.MySqlServer, SqlConnection = "<ConnectionInfo />" });
				var jobId = new JobId(db.Jobs.SaveJobMetaInfo(null, "shop", Net.Tortevik.DorneDex.Job.Business.Common.Job.JobType.Backup));

				db.Jobs.SaveJobCredentials(jobId, connection);

				Assert.Equal(ServerType.MySqlServer, db.Jobs.LoadJobShortInfo(jobId).ServerType);
			}
		}

		[Fact]
		public void UpdateToProcessVersion34_GivesEveryRowWithoutOidItsOwn()
		{
			using (var db = new ContextDatabaseHandler(_handler))
			{
				db.SaveProcessVersion(33);
			}

			Execute("insert into [JobCredentials] ([Name]) values ('a'), ('b');" +
				"insert into [Destination] ([DestinationType], [Oid]) values (1, ''), (2, 'kept');" +
				"insert into [Job] ([JobName]) values ('j')");

			ContextDatabaseUpdater.UpdateContextDatabaseProcessVersion34(_handler);

			Assert.Equal(0L, Scalar("select count(*) from (select [Oid] from [JobCredentials] union all select [Oid] from [Destination] union all select [Oid] from [Job]) where [Oid] is null or [Oid] = ''"));
			Assert.Equal(5L, Scalar("select count(distinct [Oid]) from (select [Oid] from [JobCredentials] union all select [Oid] from [Destination] union all select [Oid] from [Job])"));
			Assert.Equal("kept", Scalar("select [Oid] from [Destination] where [DestinationType] = 2"));
		}

		[Fact]
		public void Destination_IsSavedLoadedAndDeleted_AndTheContextIsTold()
		{
			var changes = new List<EntityAction>();
			_handler.DestinationChanged += (sender, e) => changes.Add(e.Action);
			var info = new DestinationDataInfo
			{
				DestinationId = new DestinationId(0, 77),
				DestinationType = DestinationType.Folder,
				DestinationName = "nightly",
				DestinationVersion = 1,
				DestinationSettings = "<FolderConfiguration Path=\"/backups\" />",
				AccessInfo = string.Empty
			};

			using (var db = new ContextDatabaseHandler(_handler))
			{
				db.Destinations.SaveDestination(info);
				var loaded = db.Destinations.LoadDestinationDataInfo(info.DestinationId);
				Assert.Equal("nightly", loaded.DestinationName);
				Assert.Equal(77, loaded.DestinationId.GlobalId);

				db.Destinations.DeleteDestination(info.DestinationId.LocalId);
				Assert.Null(db.Destinations.LoadDestinationType(info.DestinationId.LocalId));
			}

			Assert.Equal("Updated,Deleted", string.Join(",", changes));
		}

		[Fact]
		public void Profile_RoundTrips_AndItsChangeIsTold()
		{
			var changes = new List<EntityChangedEventArgs<AgentProfile>>();
			_handler.ProfileChange += (sender, e) => changes.Add(e);

			using (var db = new ContextDatabaseHandler(_handler))
			{
				Assert.Null(db.Profile.LoadAgentProfile());
				db.Profile.SaveAgentProfile(new AgentProfile { Version = 2, WorkingDir = _settings.Path, KeepLogLocal = true });
				db.Profile.SaveAgentProfile(new AgentProfile { Version = 3, WorkingDir = _settings.Path, KeepLogLocal = true });
				db.Profile.SaveFeatures(new[] { new FeatureInfo { FeatureId = 2, AlgorithmId = 5 } });

				var profile = db.Profile.LoadAgentProfile();
				Assert.Equal(_settings.Path, profile.WorkingDir);
				Assert.True(profile.KeepLogLocal);
				Assert.Equal(5, db.Profile.LoadAlgorithmId(2));
				Assert.Null(db.Profile.LoadAlgorithmId(3));
			}

			Assert.Equal(2, changes.Count);
			Assert.Equal(2, changes[1].OldEntity.Version);
			Assert.Equal(3, changes[1].Entity.Version);
		}

		[Theory]
		[InlineData(DestinationType.DropboxApp, "<DropboxAccessInfo><TokenInfo AccessToken=\"t\" ExpiresAt=\"2030-01-01\" /></DropboxAccessInfo>", ElementStatus.Ok)]
		[InlineData(DestinationType.DropboxApp, "<DropboxAccessInfo><TokenInfo AccessToken=\"t\" /></DropboxAccessInfo>", ElementStatus.Error)]
		[InlineData(DestinationType.GoogleDrive, "<DriveAccessInfo><TokenInfo AccessToken=\"t\" Version=\"3\" /></DriveAccessInfo>", ElementStatus.Ok)]
		[InlineData(DestinationType.GoogleDrive, "<DriveAccessInfo><TokenInfo AccessToken=\"t\" Version=\"2\" /></DriveAccessInfo>", ElementStatus.Error)]
		[InlineData(DestinationType.OneDrive, "<OneDriveAccessInfo ApiType=\"Graph2\"><TokenInfo AccessToken=\"t\" /></OneDriveAccessInfo>", ElementStatus.Ok)]
		[InlineData(DestinationType.OneDrive4Business, "<OneDriveAccessInfo ApiType=\"Live\"><TokenInfo AccessToken=\"t\" /></OneDriveAccessInfo>", ElementStatus.Error)]
		[InlineData(DestinationType.Box, "<BoxAccessInfo><TokenInfo AccessToken=\"\" /></BoxAccessInfo>", ElementStatus.Error)]
		public void Validate_TellsWhetherTheStoredTokenCanStillBeUsed(short destinationType, string accessInfo, ElementStatus expected)
		{
			var info = new DestinationDataInfo { DestinationType = destinationType, AccessInfo = accessInfo };

			info.Validate();

			Assert.Equal(expected, info.ElementInfo.Status);
		}

		[Fact]
		public void ResetEntities_GivesStoredEntitiesNewOids_AndClearsOAuthTokens()
		{
			using (var db = new ContextDatabaseHandler(_handler))
			{
				db.SaveProcessVersion(1);
			}

			Execute("insert into [JobCredentials] ([Name], [Oid]) values ('a', 'old-c');" +
				"insert into [Destination] ([DestinationType], [AccessInfo], [Oid]) values (5, '<DriveAccessInfo><TokenInfo AccessToken=\"secret\" /></DriveAccessInfo>', 'old-d');" +
				"insert into [Job] ([JobName], [Oid]) values ('j', 'old-j')");

			using (var db = new ContextDatabaseHandler(_handler))
			{
				db.ResetEntities();
			}

			Assert.Equal(0L, Scalar("select count(*) from (select [Oid] from [JobCredentials] union all select [Oid] from [Destination] union all select [Oid] from [Job]) where [Oid] like 'old-%'"));
			Assert.DoesNotContain("secret", (string)Scalar("select [AccessInfo] from [Destination]"));
		}
	}
}
