/*
 * Finds unsent backup jobs whose backup process is no longer running and uploads their backup
 * data, first closing them as failed when asked. Collect starts one background run at a time,
 * guarded by IsWorking and SyncRoot, and the task's continuations clear IsWorking when the run
 * ends. The worker reads the candidate list from the database and waits to confirm that each job
 * is orphaned. It then rereads the job's header, may update it, and uploads it through the service
 * context's trace service.
 */
namespace Tortevik.Net.DorneDex.Service.Trace {
	using System;
	using System.Linq;
	using System.Threading;
	using System.Threading.Tasks;
	using NLog;
	using global::Net.Tortevik.DorneDex.Client.Resources.Data;
	using global::Net.Tortevik.DorneDex.Context.Context.Data;
	using global::Net.Tortevik.DorneDex.Defs.Messages;
	using global::Net.Tortevik.DorneDex.Log.Backup;
	using global::Net.Tortevik.DorneDex.Log.Core;
	using global::Net.Tortevik.DorneDex.Log.Trace;
	using global::Net.Tortevik.DorneDex.Log.Trace.Ext;
	using global::Net.Tortevik.DorneDex.Log.Utils;
	using global::Net.Tortevik.DorneDex.Tools;
	using Tortevik.Net.DorneDex.Service.Context;

	internal static class BackupJobCollector {
		/// <summary>
		/// Source of the random wait of 30 to 180 seconds before each upload.
		/// </summary>
		private static readonly Random Rnd;
		private static readonly object SyncRoot;

		#region Constructors

		static BackupJobCollector() {
			SyncRoot = new object();
			Rnd = new Random();
		}

		#endregion

		/// <summary>
		/// Returns at once and does not wait for the run. If a run is already in progress the call
		/// does nothing, so the endJobs value of a rejected call is dropped, not queued.
		/// </summary>
		public static void Collect( ContextHandler handler, bool endJobs ) {
			Log.Debug( "{0}. Begin. EndJobs: \"{1}\".", "Collect", endJobs );

			// Checked outside the lock and again inside it, so a caller that waited for the lock
			// sees the flag set by the first caller and starts nothing.
			if ( !IsWorking ) {
				lock ( SyncRoot ) {
					if ( !IsWorking ) {
						IsWorking = true;

						var task = Task
							.Factory.StartNew( x => CollectorWorkerOnDoWork( x as ContextHandler, endJobs ), handler );
						task
							.ContinueWith( x => {
								// success
								Log.Debug( "{0}. Finished successfully.", "Collect" );
								IsWorking = false;
							}, TaskContinuationOptions.OnlyOnRanToCompletion );
						// Both continuations reset IsWorking, so the next Collect can start a new
						// run whether this one completed or threw.
						task
							.ContinueWith( t => {
								// failed
								Log.Warn( "{0}. Finished with an error.", "Collect" );

								var aggregateException = t.Exception;
								if ( aggregateException != null ) {
									Log.Error( aggregateException, "Collect" );
								}

								IsWorking = false;
							}, TaskContinuationOptions.OnlyOnFaulted );
					}
				}
			}

			Log.Debug( "{0}. Return.", "Collect" );
		}

		/// <summary>
		/// True from the moment a run is claimed until one of the continuations clears it.
		/// </summary>
		public static bool IsWorking { get; private set; }

		private static void CollectorWorkerOnDoWork( ContextHandler handler, bool endJobs ) {
			Log.Debug( "{0}. Begin. EndJobs: \"{1}\".", "CollectorWorkerOnDoWork", endJobs );

			var currentServiceContext = handler.ServiceContext as ServiceContext;

			try {
				BackupListRequest request;
				// A non-local service looks at unsent backups of every status; a local one looks
				// only at unsent backups still in Unknown status.
				if ( !currentServiceContext.IsLocal ) {
					request = new BackupListRequest { AllBackupStatuses = true, IsSent = false };
				}
				else {
					request = new BackupListRequest {
						AllBackupStatuses = false,
						BackupStatuses = new BackupStatus[] { BackupStatus.Unknown },
						IsSent = false
					};
				}

				BackupItemInfo[] backupItems;
				// The database handler is disposed before the loop, so it is not held during the
				// long per-item waits.
				using ( var handlerDb = new RoutinesDatabaseHandler( handler ) ) {
					backupItems = handlerDb.GetBackupItems( request );
				}

				foreach ( var backupItemInfo in backupItems ) {
					// Items without a local backup id have no process or local header to check, so
					// they are skipped.
					if ( !backupItemInfo.LocalBackupId.HasValue ) {
						continue;
					}

					// A job counts as orphaned only if its process is absent now and again 15
					// seconds later.
					if ( currentServiceContext.ServiceProcess.BackupProcessExists( backupItemInfo.LocalBackupId.Value ) ) {
						Log.Debug( "{0}. Backup process is working. LocalBackupId: \"{1}\".", "CollectorWorkerOnDoWork", backupItemInfo.LocalBackupId );
						continue;
					}

					Log.Debug( "{0}. Sleeping in {1} milliseconds...", "CollectorWorkerOnDoWork", 15000 );
					Thread.Sleep( 15000 );

					if ( currentServiceContext.ServiceProcess.BackupProcessExists( backupItemInfo.LocalBackupId.Value ) ) {
						Log.Debug( "{0}. Backup process is working. LocalBackupId: \"{1}\".", "CollectorWorkerOnDoWork", backupItemInfo.LocalBackupId );
						continue;
					}

					// Random.Next excludes the upper bound, so the wait is 30000 to 179999 ms.
					// Together with the 15 s check, each orphan costs 45 s to about 195 s, and
					// items are handled one after another, so three orphans take at least 135 s.
					var ms = Rnd.Next( 30000, 180000 );
					Log.Debug( "{0}. Sleeping in random {1} milliseconds...", "CollectorWorkerOnDoWork", ms );
					Thread.Sleep( ms );

					Log.Debug( "{0}. Reading backup header from the local database... LocalBackupId: \"{1}\".", "CollectorWorkerOnDoWork", backupItemInfo.LocalBackupId.Value );

					// Reread after the waits, so a record deleted in the meantime is skipped
					// rather than uploaded.
					var backupHeader = currentServiceContext.JobTraceSerivce.GetBackupHeaderRecord( backupItemInfo.LocalBackupId.Value );
					if ( backupHeader == null ) {
						Log.Debug( "{0}. Backup record has removed. LocalBackupId: \"{1}\".", "CollectorWorkerOnDoWork", backupItemInfo.LocalBackupId );
						continue;
					}

					Log.Warn( "{0}. Backup process with LocalBackupId not found. Uploading the job backup... LocalBackupId: \"{1}\".", "CollectorWorkerOnDoWork", backupItemInfo.LocalBackupId );

					// Only a job with no end time is closed: it gets an error trace entry, Failed
					// status, IsSuccess false and the current UTC end time, and the event log
					// warning reports that saved state. Otherwise the header stays as read, and
					// the upload is told whether it has an end time.
					if ( endJobs ) {
						if ( !backupHeader.EndTime.HasValue ) {
							var error = new ExceptionInfo( "JOB", 2010 );

							// log trace
							var trace = currentServiceContext.JobTraceSerivce;
							trace.TraceBackupLog( new BackupLogInfo( StringTools.GenerateRandomString() ) {
								BackupId = backupItemInfo.BackupId,
								Severity = global::Net.Tortevik.DorneDex.Log.Trace.Severity.Error,
								ActionType = "Job_LostError2",
								CreatedAt = DateTime.UtcNow,
								Parameters = new[]
										{
									new BackupLogParameter("ErrorCode", error.ToString()),
									new BackupLogParameter("Error", Strings.Ws_BackupJobUnexpectedClosedError)
								}
							} );

							// update header
							backupHeader.BackupStatus = (byte)BackupStatus.Failed;
							backupHeader.IsSuccess = false;
							backupHeader.EndTime = DateTime.UtcNow;

							currentServiceContext.JobTraceSerivce.SaveBackupHeaderRecord( backupHeader );

							// log
							var x = new SystemEventLog();
							var bufferRecordEventLogData = SystemEventLog.LoadErrorsFromWindowsLog( 8 );
							x.WriteWarningWithDetails( 1052, string.Format( Strings.Job_UnexpectedInterraptedError4, backupHeader.LocalId, backupHeader.StartTime, ((BackupStatus?)backupHeader.BackupStatus)?.GetName(), backupHeader.EndTime ), bufferRecordEventLogData );
						}
					}

					// upload
					currentServiceContext.JobTraceSerivce.UploadJobBackup( backupItemInfo.LocalBackupId.Value, backupHeader.EndTime.HasValue, null, null );
				}
			}
			catch ( Exception e ) {
				// One failing item ends the loop, so the remaining items wait for a later Collect
				// run; the error also goes to the event log.
				Log.Error( e, "CollectorWorkerOnDoWork" );

				// log
				e.WriteErrorToEventLog( 1, string.Empty, ExceptionInfo.GetEmpty() );
			}

			Log.Debug( "{0}. Return.", "CollectorWorkerOnDoWork" );
		}

		#region Properties

		/// <summary>
		/// Looked up on every access rather than cached in a field.
		/// </summary>
		private static NLog.Logger Log {
			get { return LogManager.GetCurrentClassLogger(); }
		}

		#endregion
	}
}
