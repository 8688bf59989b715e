using System;
using System.Collections.Generic;
using System.Data.Common;
using Net.Tortevik.DorneDex.Context.Context.Data.Requests;
using Net.Tortevik.DorneDex.Context.Properties;
using NLog;

namespace Net.Tortevik.DorneDex.Context.Context.Data
{
	/// <summary>
	/// The routines database of the service: what the jobs leave behind while they run (data of a
	/// job kept per destination, the last known states of the database servers).
	/// </summary>
	public class RoutinesDatabaseHandler : DatabaseHandler, IDisposable
	{
		public const string RoutinesDatabaseFileName = "routines.db";

		/// <summary>
		/// Longest value of a parameter of a log record that is stored or sent.
		/// </summary>
		public const int MaxLogRecordParamLength = 4000;

		private const bool AllowedRecreate = false;
		private const int DatabaseVersion = 32;

		public RoutinesDatabaseHandler(ContextHandler handler) : base(AllowedRecreate)
		{
			Handler = handler;
		}

		public ContextHandler Handler { get; private set; }

		protected override string DoGetCreateDatabaseCommandText()
		{
			return Resources.RoutinesDatabase;
		}

		protected override string GetClearDatabaseCommandText()
		{
			return Resources.ClearRoutinesDatabase;
		}

		protected override string DoGetDatabaseFileName()
		{
			return RoutinesDatabaseFileName;
		}

		protected override bool AllowedRecreating()
		{
			return AllowedRecreate;
		}

		protected override IEnumerable<KeyValuePair<int, string>> DoGetVersionUpdateScripts()
		{
			for (int version = 1; version <= DatabaseVersion; version++)
			{
				yield return new KeyValuePair<int, string>(version, Resources.ResourceManager.GetString($"RoutinesDatabaseToV{version}"));
			}
		}

		protected override int DoGetDatabaseVersion()
		{
			return DatabaseVersion;
		}

		/// <summary>
		/// Deletes the data that jobs keep per destination, for one job, one destination or both;
		/// returns the number of rows deleted.
		/// </summary>
		public int DeleteJobDestinationData(DeleteJobDestinationDataRequest request)
		{
			Log.Debug("{0}. Request: \"{1}\".", nameof(DeleteJobDestinationData), request);

			using (DbConnection connection = CreateDbConnection())
			using (var transaction = UseTransaction(connection))
			{
				var result = request.Run(connection);
				transaction?.Commit();
				return result;
			}
		}

		public void Dispose()
		{
			Handler = null;
		}

		private static Logger Log => LogManager.GetCurrentClassLogger();
	}
}
