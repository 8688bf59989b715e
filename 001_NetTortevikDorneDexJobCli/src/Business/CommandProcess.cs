/*
 * Holds the identifiers of one CLI job run and acts as its WCF callback object, with exception
 * details included in faults sent back to the service. Close sets IsClosePending and then raises
 * CloseRequest with the given code. When the client listener switches to intensive mode during a
 * job run that has a local backup but no backup id yet, NotifyClientListenerModeChanged clears the
 * backup's quiet flag and starts its upload through a job trace channel. Failures in that switch
 * are logged and not rethrown.
 */
using System;
using System.ServiceModel;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Context.Context.Process;
using Net.Tortevik.DorneDex.Log.Communication;
using Net.Tortevik.DorneDex.Log.Core;
using Net.Tortevik.DorneDex.Tools.Wcf;
using NLog;

namespace Net.Tortevik.DorneDex.Job.Cli.Business
{
	[CallbackBehavior(IncludeExceptionDetailInFaults = true)]
	internal class CommandProcess : ICommandProcess
	{
		#region Constructor

		public CommandProcess(string processId)
		{
			ProcessId = processId;
			// This is local time (DateTime.Now), not UTC.
			CreatedAt = DateTime.Now;
		}

		#endregion

		#region Public Methods

		public void Close(ProcessCloseCode code)
		{
			// The flag is set before the event fires, so handlers already see IsClosePending as
			// true.
			IsClosePending = true;

			RaiseCloseRequest(code);
		}

		#endregion

		#region IProcessCallback

		public string ProcessId { get; }
		
		public ProcessType ProcessType
		{
			// The type is fixed to CliProcess, and the empty setter throws away any value assigned
			// to it.
			get => ProcessType.CliProcess;
			set {}
		}
		
		public ProcessAction ProcessAction { get; set; }
		
		public bool IsClosePending { get; private set; }

		public event EventHandler<CloseRequestEventArgs> CloseRequest;

		protected void RaiseCloseRequest(ProcessCloseCode code)
		{
			// If no handler is subscribed, nothing happens.
			CloseRequest?.Invoke(this, new CloseRequestEventArgs(code));
		}

		#endregion
		#region ICommandProcess

		public JobId   JobId         { get; set; }
		public long?   MessageId     { get; set; }
		public long?   LocalBackupId { get; set; }
		public long?   BackupId      { get; set; }
		public long?   BackupObjectId     { get; set; }
        public long?   DownloadId    { get; set; }
        public long?   RestoreId     { get; set; }

        public void Ping() => Log.Debug($"Ping");

		public void NotifyClientListenerModeChanged(ListenerMode listenerMode)
		{
			// The properties are copied to locals so the log line and the condition below use the
			// same values, even if a setter runs in the meantime.
			var processAction = ProcessAction;
			var localBackupId = LocalBackupId;
			var backupId      = BackupId;

			Log.Debug("{0}. Begin. ListenerMode: \"{1}\"; ProcessType: \"{2}\"; ProcessAction: \"{3}\". LocalBackupId: \"{4}\"; BackupId: \"{5}\".",
			          nameof(NotifyClientListenerModeChanged),
			          listenerMode,
			          ProcessType,
			          processAction,
			          localBackupId,
			          backupId);
			
			// All four must hold: a RunJob action, intensive mode, a local backup, and no backup
			// id yet. In any other case the method only logs.
			if (processAction == ProcessAction.RunJob 
			    && listenerMode == ListenerMode.Intensive 
			    && localBackupId != null
			    && backupId == null)
			{
				Log.Debug($@"{nameof(NotifyClientListenerModeChanged)}. Switching the backup process into online mode...");
				try
				{
					LocalChannels.CreateJobTraceChannelFactory()
					             .UsingA(a =>
					                     {
						                     // The quiet flag is cleared before the upload is
						                     // requested, both through the same channel.
						                     a.SetIsQuietBackup(localBackupId.Value, false);
						                     a.UploadJobBackup(localBackupId.Value, false, null, null);
					                     });
				}
				catch (Exception ex)
				{
					// The error is logged and swallowed, so the caller never sees a failed switch.
					Log.Error(ex, $@"{nameof(NotifyClientListenerModeChanged)}. Failed to switch the backup process into online mode.");
				}
			}
			
			Log.Debug("{0}. Return.", nameof(NotifyClientListenerModeChanged));
		}

		public DateTime CreatedAt { get; }

		#endregion

		#region Private

		/// <summary>
		/// The logger is looked up again on every access.
		/// </summary>
		private static NLog.Logger Log => LogManager.GetCurrentClassLogger();

		#endregion
	}
}
