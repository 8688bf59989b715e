using System;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;
using Net.Tortevik.DorneDex.Defs.Model;
using NLog;

namespace Net.Tortevik.DorneDex.Context.Context.Data
{
	/// <summary>
	/// Keeps the agent's profile (working folder, monitoring switches, features, the kinds of
	/// Windows event log entries that are posted) in the single row of the Profile table of the
	/// context database.
	/// </summary>
	public class ProfileDatabaseHandler
	{
		private const int ProfileRowId = 1;

		public ProfileDatabaseHandler(ContextDatabaseHandler databaseHandler)
		{
			DatabaseHandler = databaseHandler;
		}

		public ContextDatabaseHandler DatabaseHandler { get; }

		/// <summary>
		/// The stored profile, or null when none was saved yet.
		/// </summary>
		public AgentProfile LoadAgentProfile()
		{
			using (var connection = DatabaseHandler.CreateDbConnection())
			{
				return Deserialize<AgentProfile>(LoadColumn(connection, "ProfileInfo"));
			}
		}

		/// <summary>
		/// Stores the profile; unless told otherwise, tells the subscribers of the context what
		/// changed.
		/// </summary>
		public void SaveAgentProfile(AgentProfile profile, bool raiseChanged = true)
		{
			AgentProfile oldProfile;
			using (var connection = DatabaseHandler.CreateDbConnection())
			using (var transaction = DatabaseHandler.UseTransaction(connection))
			{
				oldProfile = Deserialize<AgentProfile>(LoadColumn(connection, "ProfileInfo"));
				SaveColumn(connection, "ProfileInfo", Serialize(profile));
				transaction?.Commit();
			}

			Log.Debug("{0}. The profile is saved. Version: \"{1}\".", nameof(SaveAgentProfile), profile?.Version);

			if (raiseChanged)
			{
				// A first profile has no working folder to move files from: it stands for its own
				// previous state.
				DatabaseHandler.Handler?.RaiseProfileChange(profile, oldProfile ?? profile, EntityAction.Updated);
			}
		}

		/// <summary>
		/// Replaces the features of the stored profile (a profile is created when there is none).
		/// </summary>
		public void SaveFeatures(FeatureInfo[] features)
		{
			var profile = LoadAgentProfile() ?? new AgentProfile();
			profile.Features = features;
			SaveAgentProfile(profile, false);
		}

		/// <summary>
		/// The algorithm of the feature in the stored profile, or null when the feature is unknown.
		/// </summary>
		public int? LoadAlgorithmId(int featureId)
		{
			var feature = LoadAgentProfile()?.Features?.FirstOrDefault(x => x.FeatureId == featureId);
			return feature?.AlgorithmId;
		}

		/// <summary>
		/// Whether the agent sends its error reports: the profile's switch, on when none was set
		/// (as the options screen shows it).
		/// </summary>
		public bool LoadSendErrorReportEnabled()
		{
			return LoadAgentProfile()?.IsSendErrorReportEnabled ?? true;
		}

		public WinEventLogEntryType[] LoadPostedLogEntryTypes()
		{
			using (var connection = DatabaseHandler.CreateDbConnection())
			{
				return Deserialize<WinEventLogEntryType[]>(LoadColumn(connection, "PostedLogEntryTypes"));
			}
		}

		public void SavePostedLogEntryTypes(WinEventLogEntryType[] logEntryTypes)
		{
			using (var connection = DatabaseHandler.CreateDbConnection())
			using (var transaction = DatabaseHandler.UseTransaction(connection))
			{
				SaveColumn(connection, "PostedLogEntryTypes", Serialize(logEntryTypes));
				transaction?.Commit();
			}

			DatabaseHandler.Handler?.RaiseWinEventLogEntryTypeChanged(logEntryTypes, EntityAction.Updated);
		}

		private static string LoadColumn(DbConnection connection, string column)
		{
			using (var command = connection.CreateCommand())
			{
				command.CommandText = $"select [{column}] from [Profile] where [Id] = @Id";
				command.Parameters.Add(new SQLiteParameter("@Id", DbType.Int32) { Value = ProfileRowId });
				var value = command.ExecuteScalar();
				return value == null || value is DBNull ? null : (string)value;
			}
		}

		private static void SaveColumn(DbConnection connection, string column, string content)
		{
			using (var command = connection.CreateCommand())
			{
				command.CommandText = $"insert or ignore into [Profile] ([Id]) values (@Id); update [Profile] set [{column}] = @Content where [Id] = @Id";
				command.Parameters.Add(new SQLiteParameter("@Id", DbType.Int32) { Value = ProfileRowId });
				command.Parameters.Add(new SQLiteParameter("@Content", DbType.String) { Value = (object)content ?? DBNull.Value });
				command.ExecuteNonQuery();
			}
		}

		private static string Serialize<T>(T value)
		{
			if (value == null) return null;

			var serializer = new DataContractSerializer(typeof(T));
			using (var writer = new StringWriter())
			{
				using (var xmlWriter = XmlWriter.Create(writer))
				{
					serializer.WriteObject(xmlWriter, value);
				}

				return writer.ToString();
			}
		}

		private static T Deserialize<T>(string content)
		{
			if (string.IsNullOrEmpty(content)) return default(T);

			var serializer = new DataContractSerializer(typeof(T));
			using (var reader = XmlReader.Create(new StringReader(content)))
			{
				return (T)serializer.ReadObject(reader);
			}
		}

		private static Logger Log => LogManager.GetCurrentClassLogger();
	}
}
