/*
 * Keeps a shared table of attached client processes, keyed by process id, and lets the rest of the
 * service search, close and monitor them. A WCF singleton adds entries in Subscribe from the
 * caller's callback channel and removes them in Unsubscribe, while static helpers search the
 * table, close processes by id or filter, and check for running jobs or backups. A background
 * worker sleeps up to thirty minutes or until its lock object is pulsed, then pings every callback
 * channel and drops entries whose channel fails. The table and the worker are static and shared,
 * but the lock object the worker waits on belongs to the instance that created it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Context.Context.Process;
using Net.Tortevik.DorneDex.Log.Core;
using NLog;
using Logger = NLog.Logger;

namespace Tortevik.Net.DorneDex.Service.Context
{
	/// <summary>
	/// A single instance serves every call and calls may run at the same time, so shared state here
	/// goes through a ConcurrentDictionary or a lock.
	/// </summary>
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, IncludeExceptionDetailInFaults = true, UseSynchronizationContext = false,
		AutomaticSessionShutdown = true)]
	internal class ServiceProcess: IServiceProcess, IDisposable
	{
		#region Fields and properties

		/// <summary>
		/// Marked volatile so the double-checked read in Processes sees a fully built dictionary on
		/// every thread.
		/// </summary>
		private static volatile ConcurrentDictionary<string, AttachedProcess> _processes;

		internal static ConcurrentDictionary<string, AttachedProcess> Processes
		{
			get
			{
				// Double-checked locking: the unlocked test skips the lock once the table exists,
				// and the locked test stops two threads from each creating a table.
				if(_processes == null)
					lock(SyncRoot)
						if(_processes == null)
							_processes = new ConcurrentDictionary<string, AttachedProcess>();
				return _processes;
			}
		}

		private static NLog.Logger Log => LogManager.GetCurrentClassLogger();

		#endregion
		
		/// <summary>
		/// Locates a process using specified criteria. If the select function factory throws an exception the specific process is ignored.
		/// </summary>
		/// <param name="func">The selector function.</param>
		/// <returns>The located process or null.</returns>
		public static Tuple<string, ICommandProcess> FirstOrDefault( Func<ICommandProcess, bool> func )
		{
			// The logger is captured once, because the Log property looks it up again on every
			// access.
			var log = Log;
			log.Debug( "{0}. Begin.", nameof(FirstOrDefault) );
			// NOTE: no item is present when the result function throws an exception. 
			var result = Processes.Where( x => {
													// A selector that throws counts as no match, so one
													// broken channel cannot hide the others from the
													// search.
													try
													{
														// Result should be a new object, make sure that it is not the stored object.
														return func( x.Value.Channel );
													}
													catch(Exception e)
													{
														log.Debug( e, "{0}. Failed to enumerate the process.", nameof(FirstOrDefault) );
														return false;
													}
												}
										)
					   .Select( x => new Tuple<string, ICommandProcess>( x.Key, x.Value.Channel ) )
					   .FirstOrDefault();
			// Result is null when nothing matched, so Item1 is read with the null-conditional
			// operator.
			log.Debug( "{0}. Return ProcessId: \"{1}\".", nameof(FirstOrDefault), result?.Item1 );
			return result;
		}

		#region Monitoring

		/// <summary>
		/// Scans connected process list for dead processes. 
		/// </summary>
		internal void CollectDeadProcesses()
		{
			// NOTE: Pulsing cannot cause any error. There is an error suppressor for it.
			try
			{
				// Wakes the collector loop early so dead processes are scanned now instead of
				// after the thirty-minute wait; a pulse only wakes a thread that is already
				// waiting in Monitor.Wait.
				lock(_padlock)
					Monitor.Pulse( _padlock );
			}
			catch(Exception )
			{
			}
		}

		/// <summary>
		/// Must run inside a WCF operation with a duplex contract, since it reads the callback
		/// channel from the current operation context.
		/// </summary>
		public void Subscribe(string processId)
		{
			var log = Log;
			log.Debug( "{0}. Begin. ProcessId: \"{1}\".", nameof(Subscribe), processId );
			var cb = OperationContext.Current.GetCallbackChannel<ICommandProcess>();
			log.Debug(
					  "{0}. ProcessId: \"{1}\"; ProcessType: \"{2}\"; ProcessAction: \"{3}\"; IsClosePending: \"{4}\"; JobId: \"{5}\"; MessageId: \"{6}\"; LocalBackupId: \"{7}\"; BackupId: \"{8}\"; BackupObjectId: \"{9}\"; DownloadId: \"{10}\"; RestoreId: \"{11}\"; CreatedAt: \"{12}\".",
					  nameof(Subscribe),
					  cb.ProcessId,
					  cb.ProcessType,
					  cb.ProcessAction,
					  cb.IsClosePending,
					  cb.JobId,
					  cb.MessageId,
					  cb.LocalBackupId,
					  cb.BackupId,
					  cb.BackupObjectId,
					  cb.DownloadId,
					  cb.RestoreId,
					  cb.CreatedAt
					 );
			// The entry is keyed by the processId argument, not by cb.ProcessId, and the indexer
			// replaces any entry already stored under that key.
			var process = new AttachedProcess( cb, cb.ProcessType );
			Processes[processId] = process;
			log.Debug( "{0}. Return.", nameof(Subscribe) );
		}

		/// <summary>
		/// A missing id is not an error and only logs "not found"; exceptions from the dictionary,
		/// such as a null key, are logged and rethrown.
		/// </summary>
		public static void RemoveProcess( string processId )
		{
			var log = Log;
			log.Debug( "{0}. Begin. ProcessId: \"{1}\".", nameof(RemoveProcess), processId );

			try
			{
				var format = Processes.TryRemove( processId, out _ ) ? "{0}. The process has been removed. ProcessId: \"{1}\"." : "{0}. Process not found. ProcessId: \"{1}\".";
				log.Debug( format, nameof(RemoveProcess), processId );
			}
			catch(Exception e)
			{
				log.Error( e, nameof(RemoveProcess) );
				throw;
			}

			log.Debug( "{0}. Return.", nameof(RemoveProcess) );
		}

		/// <summary>
		/// Same removal as RemoveProcess, reached through the service contract instead of from
		/// static code.
		/// </summary>
		public void Unsubscribe(string processId)
		{
			var log = Log;
			log.Debug( "{0}. Begin. ProcessId: \"{1}\".", nameof(Unsubscribe), processId );
			try
			{
				var format = Processes.TryRemove( processId, out _ ) ? "{0}. The process has been removed. ProcessId: \"{1}\"." : "{0}. Process not found. ProcessId: \"{1}\".";
				log.Debug( format, nameof(Unsubscribe), processId );
			}
			catch(Exception e)
			{
				log.Error( e, nameof(Unsubscribe) );
				throw;
			}

			log.Debug( "{0}. Return.", nameof(Unsubscribe) );
		}

		/// <summary>
		/// The body is empty; the call returns without touching the process table.
		/// </summary>
		public void Ping(string processId)
		{
		}
		
		/// <summary>
		/// Closes matching processes but, unlike CloseProcesses, leaves their entries in the table
		/// for Unsubscribe or the collector to remove.
		/// </summary>
		public void CloseAllProcesses(ProcessCloseCode code, params ProcessType[] processTypes)
		{
			var log = Log;
			log.Debug( "{0}. Begin. Code: \"{1}\".", nameof(CloseAllProcesses), code );
			// A null or empty type list selects every process; otherwise only entries whose type
			// is listed, so passing ConfigProcess alone closes only configuration processes.
			var processesToClose = (processTypes == null || processTypes.Length == 0)
									   ? Processes.ToArray()
									   : Processes.Where( x => processTypes.Any( x1 => x1 == x.Value.ProcessType ) ).ToArray();
			log.Debug( "{0}. Attached process count: \"{1}\".", nameof(CloseAllProcesses), processesToClose.Length );

			// Each close has its own try block, so one failing channel does not stop the others
			// from being closed.
			foreach(var process in processesToClose)
				try
				{
					log.Debug( "{0}. Close process: \"{1}\".", nameof(CloseAllProcesses), process.Key );
					process.Value.Channel.Close( code );
				}
				catch(Exception exception)
				{
					log.Error( exception, "{0}. Failed to close the proces.", nameof(CloseAllProcesses) );
				}

			log.Debug( "{0}. Return.", nameof(CloseAllProcesses) );
		}

		/// <summary>
		/// Works on an array snapshot, so entries added or removed during the check do not affect
		/// it.
		/// </summary>
		public bool BackupProcessExists(long localBackupId)
		{
			var processes = Processes.ToArray();
			Log.Debug( "{0}. Begin. ProcessCount: \"{1}\".", nameof(BackupProcessExists), processes.Length );
			var result = processes.Any(
									   x => {
												bool backupProcessExists;
												try
												{
													var processId = x.Key;
													var attachedProcess = x.Value;
													var processType = attachedProcess.ProcessType;
													// Configuration processes never run backups, so they
													// are skipped before their channel is read.
													if(processType == ProcessType.ConfigProcess)
													{
														Log.Debug(
																  "{0}. Skip config process. ProcessId: \"{1}\".",
																  nameof(BackupProcessExists),
																  processId
																 );
														return false;
													}

													var processAction = attachedProcess.Channel.ProcessAction;
													var localBackupIdeId = attachedProcess.Channel.LocalBackupId;
													Log.Debug(
															  "{0}. Checking process. ProcessId: \"{1}\"; ProcessType: \"{2}\"; ProcessAction: \"{3}\"; LocalBackupId: \"{4}\".",
															  nameof(BackupProcessExists),
															  processId,
															  processType,
															  processAction,
															  localBackupIdeId
															 );
													// A match needs all three conditions: with
													// localBackupId 5, a RunJob process with
													// LocalBackupId 5 matches, while one with a null
													// LocalBackupId or another action does not.
													backupProcessExists = processAction == ProcessAction.RunJob && localBackupIdeId.HasValue && localBackupIdeId.Value == localBackupId;
												}
												catch(Exception e)
												{
													// A channel that throws while being read counts as
													// no match, and Any goes on to the next process.
													Log.Debug( e, "{0}. Failed to check a process. Return item: false.", nameof(BackupProcessExists) );
													backupProcessExists = false;
												}

												return backupProcessExists;
											}
									  );
			Log.Debug( "{0}. Return: \"{1}\".", nameof(BackupProcessExists), result );
			return result;
		}

		/// <summary>
		/// Closes the process.
		/// </summary>
		/// <param name="processId">The process identifier.</param>
		/// <param name="code">The close code.</param>
		/// <returns>True if the command was done and false if failed (O. e. the specific process has not been located).</returns>
		public static bool CloseProcess(string processId, ProcessCloseCode code)
		{
			var log = Log;
			log.Debug( "{0}. Begin. ProcessId: \"{1}\"; Code: \"{2}\"", nameof(CloseProcess), processId, code );
			var result = Processes.TryGetValue( processId, out var attachedProcess );
			if(result)
			{
				log.Debug( "{0}. Closing the process...", nameof(CloseProcess) );
				try
				{
					attachedProcess.Channel.Close( code );
				}
				catch(Exception e)
				{
					result = false;
					log.Debug( e, "{0}. Can't close the process.", nameof(CloseProcesses) );
				}
			}
			else
				log.Debug( "{0}. Process not found.", nameof(CloseProcess) );

			log.Debug( "{0}. Return: \"{1}\".", nameof(CloseProcess), result );
			return result;
		}

		/// <summary>
		/// Closes processes by the filter function and specified code. The filter function takes the standard command process.
		/// </summary>
		/// <param name="func">The filter function.</param>
		/// <param name="code">The close code.</param>
		public static void CloseProcesses(Func<ICommandProcess, bool> func, ProcessCloseCode code)
		{
			var log = Log;
			log.Debug( "{0}. Begin. Code: \"{1}\".", nameof(CloseProcesses), code );

			// The same processes get table.
			var processes = Processes;

			// Enumerating processes first.
			try
			{
				var processIds = processes.Where(
												 x => {
														  try
														  {
															  log.Debug( "{0}. Evaluating a process with function... ProcessId: \"{1}\".", nameof(CloseProcesses), x.Key );
															  // The filter receives the callback channel, not the
															  // stored AttachedProcess.
															  return func( x.Value.Channel );
														  }
														  catch(ObjectDisposedException e)
														  {
															  // If the process is disposed this junk has not been cleaned up. Return true to remove the item.
															  log.Debug(
																		(Exception)e,
																		"{0}. The process is disposed. Failed to evaluate the process.",
																		nameof(CloseProcesses)
																	   );
															  // A disposed channel is picked on purpose so that
															  // its entry gets removed.
															  return true;
														  }
														  catch(Exception e)
														  {
															  log.Debug( e, "{0}. Failed to evaluate the process.", nameof(CloseProcesses) );
															  // Any other filter failure keeps the process in the
															  // table and leaves it open.
															  return false;
														  }
													  }
										)
						  .ToArray();

				// Removing and closing proceeess from cached process collection.
				foreach(var x in processIds)
					if(processes.TryRemove( x.Key, out var attachedProcess ))
						try
						{
							log.Debug( "{0}. Close the process... ProcessId: \"{1}\".", nameof(CloseProcesses), x.Key );
							attachedProcess.Channel.Close( code );
						}
						catch(Exception e)
						{
							log.Debug( e, "{0}. Can't close the process.", nameof(CloseProcesses) );
						}
			}
			catch(Exception e)
			{
				// Every failure is logged at debug level and swallowed; callers get no signal that
				// closing failed.
				log.Debug( e, nameof(CloseProcesses) );
			}

			log.Debug( "{0}. Return.", nameof(CloseProcesses) );
		}


		#endregion
		
		/// <summary>
		/// Returns true on the first non-configuration process whose JobId equals jobId; the static
		/// Equals copes with a null JobId on either side.
		/// </summary>
		internal bool ExistProcess(JobId jobId)
		{
			var log = Log;
			log.Debug( "{0}. Begin. JobId: \"{1}\".", nameof(ExistProcess), jobId );
			var result = false;
			foreach(var process in Processes.Values)
			{
				if(process.ProcessType == ProcessType.ConfigProcess)
					continue;
				try
				{
					if(Equals( process.Channel.JobId, jobId ))
					{
						result = true;
						break;
					}
				}
				catch(Exception e)
				{
					// A process whose JobId cannot be read is skipped rather than ending the
					// search.
					log.Debug( e, "{0}. Failed to read JobId.", nameof(ExistProcess) );
					continue;
				}
			}

			log.Debug( "{0}. Return: \"{1}\".", nameof(ExistProcess), result );
			return result;
		}

		#region Process collector

		/// <summary>
		/// Starts the collector loop on a thread-pool thread; while the worker is busy, a second
		/// call only logs.
		/// </summary>
		public void StartProcessListener()
		{
			var log = Log;
			log.Debug( "{0}. Begin.", nameof(StartProcessListener) );
			if(IsProcessListenerStarted)
				log.Debug( "{0}. The process listener is already started.", nameof(StartProcessListener) );
			else
			{
				log.Debug( "{0}. Starting the process listener...", nameof(StartProcessListener) );
				CollectorWorker.RunWorkerAsync();
			}

			log.Debug( "{0}. Return.", nameof(StartProcessListener) );
		}

		public void StopProcessListener()
		{
			var log = Log;
			Log.Debug( "{0}. Begin.", nameof(StopProcessListener) );
			if(IsProcessListenerStarted)
			{
				log.Debug( "{0}. Stopping the process listener...", nameof(StopProcessListener) );
				// CancelAsync only raises CancellationPending; the pulse wakes the loop from its
				// long wait so it sees the flag at once.
				CollectorWorker.CancelAsync();
				lock(_padlock)
					Monitor.Pulse( _padlock );
			}
			else
				log.Debug( "{0}. The process listener is already stopped.", nameof(StopProcessListener) );

			log.Debug( "{0}. Return.", nameof(StopProcessListener) );
		}

		/// <summary>
		/// False when no worker has been created yet, since the null-conditional result is then not
		/// true.
		/// </summary>
		public bool IsProcessListenerStarted => _collectorWorker?.IsBusy == true;

		/// <summary>
		/// Static, so one collector worker is shared by all instances; it is reset to null when
		/// disposed.
		/// </summary>
		private static volatile BackgroundWorker _collectorWorker;
		private static readonly object SyncRoot = new object();
		private readonly object _padlock = new object();

		/// <summary>
		/// Created lazily with double-checked locking; the private setter lets the Disposed handler
		/// clear it so the next start builds a new worker.
		/// </summary>
		protected BackgroundWorker CollectorWorker
		{
			get
			{
				if(_collectorWorker == null)
					lock(SyncRoot)
						if(_collectorWorker == null)
							_collectorWorker = CreateCollectorWorker();
				return _collectorWorker;
			}
			private set
			{
				lock(SyncRoot) 
					_collectorWorker = value;
			}
		}

		private BackgroundWorker CreateCollectorWorker()
		{
			// WorkerSupportsCancellation must be true or BackgroundWorker.CancelAsync throws
			// InvalidOperationException.
			var worker = new BackgroundWorker
						 {
							 WorkerSupportsCancellation = true
						 };
			worker.Disposed += CollectorWorkerOnDisposed;
			worker.RunWorkerCompleted += CollectorWorkerOnRunWorkerCompleted;
			worker.DoWork += CollectorWorkerOnDoWork;
			return worker;
		}

		private void CollectorWorkerOnDoWork(object sender, DoWorkEventArgs doWorkEventArgs)
		{
			var log = Log;
			log.Debug( "{0}. Begin.", nameof(CollectorWorkerOnDoWork) );
			var worker = sender as BackgroundWorker;
			var removeIds = new List<string>();
			// The loop runs until cancellation; an exception in one pass is logged by the outer
			// catch and the next pass starts.
			while(!worker.CancellationPending)
				try
				{
					lock(_padlock)
					{
						removeIds.Clear();
						// Timeout is set to thirty minutes as a normal rescan interval. No clean operations are done if there is nothing done.
						// Waking up more frequently might cause performance issues.
						Monitor.Wait( _padlock, 1000 * 60 * 30 );
						// Checked right after waking, because Stop and Dispose pulse after
						// requesting cancellation.
						if(worker.CancellationPending)
							break;

						// NOTE: *.ToArray members (like ConcurrentDictionary) lock the collection from modifications and read operations do not cause dead lock. The ToArray is a breaking point.
						var processes = Processes.ToArray();

						log.Debug( "{0}. Checking for processes...", nameof(CollectorWorkerOnDoWork) );
						// The lock is held during the whole scan, so callers that pulse wait until
						// it ends.
						foreach(var process in processes)
							try
							{
								log.Debug( "{0}. Pinging the process... ProcessId: \"{1}\".", nameof(CollectorWorkerOnDoWork), process.Key );
								// NOTE: The call will cause a socket poll thread lock for 1.5 minute if the connection is closed without close request call.  
								process.Value.Channel.Ping();
							}
							catch(ObjectDisposedException e)
							{
								log.Debug( (Exception)e, "{0}. Failed to ping the process.", nameof(CollectorWorkerOnDoWork) );
								// A disposed channel is removed whatever its process type.
								removeIds.Add( process.Key );
							}
							catch(Exception e)
							{
								//It is only possible to restore the connection if it has been set up by the configuration client.
								log.Debug( e, "{0}. Failed to ping the process.", nameof(CollectorWorkerOnDoWork) );
								// Other ping failures remove only configuration processes; entries
								// of other types stay in the table.
								if(process.Value.ProcessType == ProcessType.ConfigProcess)
									removeIds.Add( process.Key );
							}

						if(removeIds.Count > 0)
						{
							foreach(var id in removeIds)
							{
								log.Debug( "{0}. Removing process... ProcessId: \"{1}\".", nameof(CollectorWorkerOnDoWork), id );
								// TryRemove tolerates an id that an Unsubscribe call has already
								// removed.
								Processes.TryRemove( id, out _ );
							}

							log.Debug( "{0}. Checking for processes - Done.", nameof(CollectorWorkerOnDoWork) );
						}

						if(worker.CancellationPending)
							break;
					}
				}
				catch(Exception e)
				{
					log.Error( e, nameof(CollectorWorkerOnDoWork) );
				}

			log.Debug( "{0}. Return.", nameof(CollectorWorkerOnDoWork) );
		}

		/// <summary>
		/// Disposing the finished worker raises its Disposed event, which clears the table and
		/// resets the worker field.
		/// </summary>
		private void CollectorWorkerOnRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs runWorkerCompletedEventArgs)
		{
			var worker = sender as BackgroundWorker;
			worker.Dispose();
		}

		private void CollectorWorkerOnDisposed(object sender, EventArgs eventArgs)
		{
			// Clears the static table for every instance, so all processes must subscribe again
			// after the collector stops.
			Processes.Clear();
			CollectorWorker = null;
		}

		~ServiceProcess()
		{
			Dispose();
		}

		/// <summary>
		/// Only requests the stop; the table is cleared later, when the worker completes and is
		/// disposed.
		/// </summary>
		public void Dispose()
		{
			try
			{
				// Requests cancellation and wakes the loop, which exits at its cancellation check;
				// the table is cleared once the worker completes.
				var worker = _collectorWorker;
				if(worker != null && worker.IsBusy)
				{
					worker.CancelAsync();
					lock(_padlock)
						Monitor.Pulse( _padlock );
				}
			}
			catch(Exception e)
			{
				Log.Error( e, nameof(Dispose) );
			}
		}

		#endregion
	}
}
