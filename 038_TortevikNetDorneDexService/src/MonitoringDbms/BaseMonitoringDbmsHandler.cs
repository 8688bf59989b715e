/*
 * Checks whether the database servers used by configured jobs can be reached, compares each result
 * with the last state stored in the local DbmsState table, and reports changes. Execute blocks on
 * ExecuteAsync, which uses GetJobCredentialsForCheck to pick credentials and
 * LoadSavedDbmsStateInfosAsync to read stored states. It then prunes stale rows with
 * SaveDbmsStateInfos and starts one CheckDbmsState task per credential. Each task probes the
 * server with GetCurrentDbmsStateInfosAsync, calls the subclass's SendNotifications on a real
 * transition, and writes the new state back. The injected _context is the only state the tasks
 * share, and every database step opens its own handler and connection.
 */
#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Context.Context.Data;
using Net.Tortevik.DorneDex.Context.Context.Data.Ext;
using Net.Tortevik.DorneDex.Defs.Native;
using Net.Tortevik.DorneDex.Job.Business.Common.Job;
using Net.Tortevik.DorneDex.Job.Business.Ext;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Net.Tortevik.DorneDex.Job.Cli.Business.Ext;
using Net.Tortevik.DorneDex.Job.Core;
using Net.Tortevik.DorneDex.Log.ClientContent;
using Net.Tortevik.DorneDex.Log.StateDbms;
using Net.Tortevik.DorneDex.Messages.Data.Job;
using Net.Tortevik.DorneDex.Tools;
using Net.Tortevik.DorneDex.Tools.Data;

using NLog;

using Tortevik.Net.DorneDex.Service.Context;
using Tortevik.Net.DorneDex.Service.PRINORA.ext;

using DorneDex.Destination.Provider.Data;

#endregion

namespace Tortevik.Net.DorneDex.Service.MonitoringDbms
{
	/// <summary>
	/// The <see cref="BaseMonitoringDbmsHandler" /> class.
	/// </summary>
	public abstract class BaseMonitoringDbmsHandler
	{
		#region Private Members

		private readonly object _lock = new();

		#endregion

		#region Public Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="BaseMonitoringDbmsHandler" /> class.
		/// </summary>
		/// <param name="context">The context.</param>
		public BaseMonitoringDbmsHandler(ServiceContext context)
		{
			// The context is required up front because every database access and the agent key
			// read go through it.
			_context = context ?? throw new ArgumentNullException(nameof(context));
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Executes the specified cancellation token.
		/// </summary>
		/// <param name="cancellationToken">The cancellation token.</param>
		public void Execute(CancellationToken cancellationToken)
		{
			// Synchronous entry point for callers without async support; failures are logged here
			// and then rethrown unchanged.
			ILogger log = Log;
			log.Debug("{0}. Begin.", nameof(Execute));
			try {
				// GetAwaiter().GetResult() surfaces the task's own exception rather than wrapping
				// it in an AggregateException.
				ExecuteAsync(cancellationToken)
					.GetAwaiter()
					.GetResult();
			}
			catch (Exception exception) {
				log.Error(exception, nameof(Execute));
				throw;
			}

			log.Debug("{0}. Return.", nameof(Execute));
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Probes one server, retrying remote servers, and returns the last attempt's outcome. It
		/// stops early on the first Available result, so a remote server that fails twice and then
		/// answers yields Available.
		/// </summary>
		private async Task<CurrentDbmsStateInfo> GetCurrentDbmsStateInfosAsync(
			CancellationToken cancellationToken,
			JobCredentialsShortInfo jobCredentialInfo)
		{
			ILogger log = Log;
			log.Trace(
				"{0}. Begin. JobCredentialInfo: \"{1}\".",
				nameof(GetCurrentDbmsStateInfosAsync),
				jobCredentialInfo);

			// The time is captured before any retries, so StateTime marks when probing began, not
			// when it ended.
			DateTime startTime = DateTime.UtcNow;
			jobCredentialInfo.ExtractExt(out JobCredentials? jobCredentials, out IDatabaseConnectionInfo? databaseConnectionInfo);
			CurrentDbmsStateInfo result;
			if (databaseConnectionInfo != null) {
				Random random = new();
				int attemptNo = 0, attemptsCount;
				// A local SQL Server gets a single attempt, while every other server type gets up
				// to three.
				if (jobCredentialInfo.ServerType == Tortevik.SqlServerMeta.ServerType.LocalSqlServer) {
					attemptsCount = 1;
				}
				else {
					attemptsCount = 3;
				}

				do {
					if (attemptNo > 0) {
						// Random.Next(3) returns 0, 1 or 2, so the pause before a retry is 0, 500
						// or 1000 ms. Cancellation throws here, outside the try, and ends the
						// probe.
						await Task.Delay(500 * random.Next(3), cancellationToken);
					}

					// The impersonation scope is disposed at the end of each attempt, so every
					// retry logs in again.
					try {
						using WindowsImpersonationContextFacade? context = (databaseConnectionInfo as IWithCredentials)?.LogIn(jobCredentials);
						StateActivityDbms dbmsStateStatus =
							databaseConnectionInfo.DatabaseOperations.CheckConnection(out string? dbmsConnectionFailedInfo)
								? StateActivityDbms.Available
								: StateActivityDbms.NotAvailable;
						result = new CurrentDbmsStateInfo {
							State = dbmsStateStatus,
							ErrorDetails = dbmsConnectionFailedInfo
						};

						if (dbmsStateStatus == StateActivityDbms.Available) {
							break;
						}
					}
					catch (Exception exception) {
						// A thrown probe counts as NotAvailable, keeping the exception text so a
						// later notification can show it.
						result = new CurrentDbmsStateInfo {
							State = StateActivityDbms.NotAvailable,
							ErrorDetails = exception.GetFullMessage()
						};
					}

					attemptNo++;
				}
				while (attemptNo < attemptsCount);
			}
			else {
				// Without connection info the state is NotSet, which CheckDbmsState neither saves
				// nor reports.
				log.Warn("{0}. Database connection info is null.", nameof(GetCurrentDbmsStateInfosAsync));
				result = new CurrentDbmsStateInfo {
					State = StateActivityDbms.NotSet
				};
			}

			result.StateTime = startTime;
			log.Trace("{0}. Return: \"{1}\".", nameof(GetCurrentDbmsStateInfosAsync), result);
			return result;
		}

		/// <summary>
		/// Reads every stored row. coalesce stands in the current SQLite time for a missing
		/// ChangeState, so StateTime is never null.
		/// </summary>
		private async Task<IEnumerable<SavedDbmsStateInfo>> LoadSavedDbmsStateInfosAsync(CancellationToken cancellationToken)
		{
			ILogger log = Log;
			log.Trace("{0}. Begin.", nameof(LoadSavedDbmsStateInfosAsync));

			IEnumerable<SavedDbmsStateInfo> result;
			try {
				using RoutinesDatabaseHandler dbHandler = new(_context.Handler);
				using DbConnection connection = dbHandler.CreateDbConnection();
				using TransactionHandler? transaction = dbHandler.UseTransaction(connection);
				using DbCommand command = connection.CreateCommand();
				command.CommandText = @"
                        SELECT [JobCredentialsId], [State], coalesce([ChangeState], DATETIME('now')) AS [StateTime]
                        FROM [DbmsState]";
				result = await command.SqlQueryAsync<SavedDbmsStateInfo>(
					cancellationToken,
					DateTimeKind.Utc);
				transaction?.Commit();
			}
			catch (Exception exception) {
				// Load failures are wrapped, so ExecuteAsync aborts before any state is pruned or
				// checked.
				throw new MonitoringDbmsException("Failed to load saved DBMS states.", exception);
			}

			log.Trace("{0}. Return \"{1}\" records.", nameof(LoadSavedDbmsStateInfosAsync), result.Count());
			return result;
		}

		/// <summary>
		/// Writes the given rows in one connection and transaction. With clearAll the table is
		/// emptied first, so afterwards it holds exactly the given rows; otherwise rows are
		/// upserted one by one.
		/// </summary>
		private void SaveDbmsStateInfos(IEnumerable<SavedDbmsStateInfo> dbmsStateInfos, bool clearAll)
		{
			ILogger log = Log;
			log.Trace(
				"{0}. Begin. DbmsStateInfos: \"{1}\"; ClearAll: \"{2}\".",
				nameof(SaveDbmsStateInfos),
				dbmsStateInfos.Count(),
				clearAll);

			try {
				using RoutinesDatabaseHandler dbHandler = new(_context.Handler);
				using DbConnection connection = dbHandler.CreateDbConnection();
				using TransactionHandler? transaction = dbHandler.UseTransaction(connection);
				if (clearAll) {
					using DbCommand command = connection.CreateCommand();
					command.CommandText = "DELETE FROM [DbmsState]";
					command.ExecuteNonQuery();
				}

				if (dbmsStateInfos.Any()) {
					using DbCommand command = connection.CreateCommand();
					// After a full delete a plain INSERT is enough. Otherwise SQLite's REPLACE
					// overwrites any existing row that conflicts on a unique key.
					command.CommandText = $@"
                            {(clearAll ? "INSERT" : "REPLACE")} INTO [DbmsState] ([JobCredentialsId], [State], [ChangeState])
                            VALUES (@jobCredentialsId, @state, @stateTime)";
					// The three parameters are created once and only their values change per row,
					// so a single command serves the whole loop.
					SQLiteParameter jobCredentialsIdParameter = new("@jobCredentialsId", System.Data.DbType.Int64);
					SQLiteParameter stateParameter = new("@state", System.Data.DbType.Byte);
					SQLiteParameter stateTimeParameter = new("@stateTime", System.Data.DbType.DateTime);
					command.Parameters.Add(jobCredentialsIdParameter);
					command.Parameters.Add(stateParameter);
					command.Parameters.Add(stateTimeParameter);
					foreach (SavedDbmsStateInfo value in dbmsStateInfos) {
						jobCredentialsIdParameter.Value = value.JobCredentialsId;
						stateParameter.Value = value.State;
						stateTimeParameter.Value = value.StateTime;
						command.ExecuteNonQuery();
					}
				}

				transaction?.Commit();
			}
			catch (Exception exception) {
				throw new MonitoringDbmsException("Failed to save DBMS states.", exception);
			}

			log.Trace("{0}. Return.", nameof(SaveDbmsStateInfos));
		}

		/// <summary>
		/// Receives one changed server state per call. Calls come from separate CheckDbmsState
		/// tasks, so after a retry delay they may run on different threads.
		/// </summary>
		protected abstract void SendNotifications(StateDbmsInfo[] notificationDatas);

		/// <summary>
		/// Decides whether a probe result is new, changed or unchanged. If nothing was saved, or
		/// NotSet was saved, a real result is stored silently. If a known state changes, for
		/// example from Available to NotAvailable, a notification is sent and the new state saved.
		/// A NotSet probe changes nothing.
		/// </summary>
		private async Task CheckDbmsState(
			CancellationToken cancellationToken,
			JobCredentialsShortInfo jobCredentialInfo,
			SavedDbmsStateInfo? savedDbmsStateInfo)
		{
			ILogger log = Log;
			log.Trace(
				"{0}. Begin. JobCredentialsInfo: \"{1}\"; SavedDbmsStateInfo: \"{2}\".",
				nameof(CheckDbmsState),
				jobCredentialInfo,
				savedDbmsStateInfo);
			try {
				CurrentDbmsStateInfo currentDbmsStateInfo = await GetCurrentDbmsStateInfosAsync(cancellationToken, jobCredentialInfo);

				bool needChange = false;
				if ((savedDbmsStateInfo == null) || (savedDbmsStateInfo.State == StateActivityDbms.NotSet)) {
					needChange = currentDbmsStateInfo.State != StateActivityDbms.NotSet;
				}
				else if ((currentDbmsStateInfo.State != StateActivityDbms.NotSet) && (currentDbmsStateInfo.State != savedDbmsStateInfo.State)) {
					needChange = true;
					StateDbmsInfo stateDbms = new() {
						ServerType = jobCredentialInfo.ServerType,
						ServerName = jobCredentialInfo.GenerateName(),
						StateActivityDbms = currentDbmsStateInfo.State,
						StateDate = currentDbmsStateInfo.StateTime,
						TimePreviosStateChange = savedDbmsStateInfo.StateTime,
						ErrorDetail = currentDbmsStateInfo.ErrorDetails
					};
					log.Trace("{0}. Sending notification...", nameof(CheckDbmsState));
					SendNotifications(new[] { stateDbms });
				}

				if (needChange) {
					log.Trace("{0}. Saving current DBMS state...", nameof(CheckDbmsState));
					SavedDbmsStateInfo savedStateInfo = new() {
						JobCredentialsId = jobCredentialInfo.Id.LocalId,
						State = currentDbmsStateInfo.State,
						StateTime = currentDbmsStateInfo.StateTime
					};
					// clearAll is false, so only this credential's row is replaced and rows
					// written by parallel tasks remain.
					SaveDbmsStateInfos(new[] { savedStateInfo }, false);
				}
			}
			catch (Exception exception) {
				// Errors are logged and swallowed, so one failing server does not fault
				// Task.WhenAll or stop the other checks.
				log.Error(exception, "{0}. Failed to check DBMS state (\"{1}\").", nameof(ExecuteAsync), jobCredentialInfo);
			}

			log.Trace("{0}. Return.", nameof(CheckDbmsState));
		}

		/// <summary>
		/// Collects credentials to watch. MySQL and phpMyAdmin jobs always contribute their
		/// credentials. Other jobs contribute theirs only when they back up at least one database.
		/// Restore triggers contribute credentials by global id.
		/// </summary>
		private IEnumerable<JobCredentialsShortInfo> GetJobCredentialsForCheck()
		{
			using ContextDatabaseHandler dbHandler = new(_context.Handler);
			ClientContentDatabaseHandler clientContentDb = dbHandler.ClientContent;
			JobDatabaseHandler jobDb = new(dbHandler);
			IEnumerable<JobDataInfo> jobDatas = jobDb.LoadJobsData(false, false);
			IEnumerable<long> jobCredentialsLocalIds = Array.Empty<long>(), jobCredentialsGlobalIds = Array.Empty<long>();
			// Adds one local id and returns a fresh array. Union drops duplicates, so a credential
			// shared by several jobs appears once; a null credentials id leaves the list
			// unchanged.
			IEnumerable<long> addJobCredentialsLocalId(IEnumerable<long>? localIds, JobCredentialsId? jobCredentialsId)
			{
				return ((localIds == null) || (jobCredentialsId == null))
					? localIds!
					: localIds.Union(new[]
						{
							jobCredentialsId.LocalId
						})
						.ToArray();
			}

			foreach (JobDataInfo jobData in jobDatas) {
				IJobInfo jobInfo = jobData.ToJobInfo(null, null);
				switch (jobData.ServerType) {
					case global::Tortevik.SqlServerMeta.ServerType.PhpMyAdminServer:
					case global::Tortevik.SqlServerMeta.ServerType.MySqlServer: {
						jobCredentialsLocalIds = addJobCredentialsLocalId(jobCredentialsLocalIds, jobData.JobCredentialsId);
						break;
					}

					default: {
						if (jobInfo.DatabaseBackupInfo.AllNonSystemDatabases
							|| jobInfo.DatabaseBackupInfo.Databases.Any())
						{
							jobCredentialsLocalIds = addJobCredentialsLocalId(jobCredentialsLocalIds, jobData.JobCredentialsId);
						}

						// Only SqlDatabaseRestoreTrigger instances are kept; their
						// JobCredentialsId values are compared with global ids below.
						JobTriggerDataInfo[] triggersData = jobDb.LoadJobTriggers(jobData.JobId, null)!;
						if ((triggersData != null) && triggersData.Any()) {
							global::Net.Tortevik.DorneDex.Job.Core.Triggers.IJobTriggersFactory jobTriggerFactory = jobInfo.CreateJobTriggersFactory();
							global::Net.Tortevik.DorneDex.Job.Core.Triggers.SqlDatabaseRestoreTrigger[] sqlDatabaseRestoreTriggers =
								triggersData.Select(p => jobTriggerFactory.CreateJobTrigger(jobInfo, p.TriggerId, p.TriggerTypeId, p.TriggerSettings))
									.OfType<global::Net.Tortevik.DorneDex.Job.Core.Triggers.SqlDatabaseRestoreTrigger>()
									.Where(p => p != null)
									.ToArray();
							jobCredentialsGlobalIds = jobCredentialsGlobalIds.Union(sqlDatabaseRestoreTriggers.Select(p => p.JobCredentialsId))
								.ToArray();
						}

						break;
					}
				}
			}

			// A credential qualifies when its local id or its global id was collected above.
			JobCredentialsShortInfo[] result = clientContentDb.LoadAllJobCredentialsInfo(false, null)
				.Where(
					p => jobCredentialsLocalIds.Contains(p.Id.LocalId)
						|| jobCredentialsGlobalIds.Contains(p.Id.GlobalId))
				.ToArray();
			return result;
		}

		/// <summary>
		/// Runs one monitoring pass. It loads the credentials and the saved states, rewrites the
		/// table with only relevant rows, then awaits all per-credential checks.
		/// </summary>
		private async Task ExecuteAsync(CancellationToken cancellationToken)
		{
			ILogger log = Log;
			log.Trace("{0}. Begin.", nameof(ExecuteAsync));

			try {
				_ = _context.AgentIdentificator.AgentKey;
				log.Trace("{0}. Loading job credentials info...", nameof(ExecuteAsync));
				IEnumerable<JobCredentialsShortInfo> jobCredentialInfos = GetJobCredentialsForCheck();
				log.Trace("{0}. Job credentials info loaded: \"{1}\".", nameof(ExecuteAsync), jobCredentialInfos.Count());

				// With no credentials to check the stored table is left untouched, even if it
				// holds old rows.
				if (jobCredentialInfos.Any()) {
					log.Trace("{0}. Loading saved DBMS states...", nameof(ExecuteAsync));
					SavedDbmsStateInfo[] savedDbmsStateInfos = (await LoadSavedDbmsStateInfosAsync(cancellationToken)).ToArray();
					log.Trace("{0}. Saved DBMS states loaded: \"{1}\".", nameof(ExecuteAsync), savedDbmsStateInfos.Count());
					// Drops saved rows whose credentials are no longer monitored. With clearAll
					// set, the next call leaves only these rows in the table.
					savedDbmsStateInfos = savedDbmsStateInfos.Where(p => jobCredentialInfos.Any(i => i.Id.LocalId == p.JobCredentialsId))
						.ToArray();
					log.Trace(
						"{0}. Re-saving DBMS states only for existing connections (\"{1}\")....",
						nameof(ExecuteAsync),
						savedDbmsStateInfos.Count());
					SaveDbmsStateInfos(savedDbmsStateInfos, true);
					Task[] tasks = jobCredentialInfos.Select(
							p =>
							{
								// Saved rows are matched by local id; a credential checked for the
								// first time gets null.
								SavedDbmsStateInfo? savedDbmsStateInfo = savedDbmsStateInfos.Where(i => i.JobCredentialsId == p.Id.LocalId)
									.FirstOrDefault();
								return CheckDbmsState(cancellationToken, p, savedDbmsStateInfo);
							})
						.ToArray();
					log.Trace("{0}. Waiting for all tasks to complete.", nameof(ExecuteAsync));
					await Task.WhenAll(tasks);
				}
			}
			catch (Exception exception) {
				// A wrapped failure is replaced by the exception TryFlatten extracts; any other
				// exception is rethrown unchanged.
				if ((exception is AggregateException aggregateException) && aggregateException.TryFlatten(out Exception? realException)) {
					throw realException;
				}

				throw;
			}

			log.Trace("{0}. Return.", nameof(ExecuteAsync));
		}

		#endregion

		#region Private Properties

		protected static ILogger Log => LogManager.GetCurrentClassLogger();

		protected readonly ServiceContext _context;

		#endregion

		#region Private Classes

		/// <summary>
		/// One DbmsState row; JobCredentialsId holds the credentials' local id, and StateTime is
		/// when that state was recorded.
		/// </summary>
		private class SavedDbmsStateInfo
		{
			#region Public Properties

			public long JobCredentialsId { get; set; }

			public StateActivityDbms State { get; set; }

			public DateTime StateTime { get; set; }

			#endregion
		}

		/// <summary>
		/// The outcome of one probe, with StateTime set to when probing began.
		/// </summary>
		private class CurrentDbmsStateInfo
		{
			#region Public Properties

			public StateActivityDbms State { get; set; }

			public DateTime StateTime { get; set; }

			/// <summary>
			/// Holds the connection-check message or the exception text, and is left null for
			/// NotSet.
			/// </summary>
			public string? ErrorDetails { get; set; }

			#endregion
		}

		#endregion
	}
}
