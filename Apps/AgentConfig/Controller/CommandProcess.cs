using System;
using System.ServiceModel;
using NLog;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Context.Context.Process;
using Net.Tortevik.DorneDex.Log.Core;

namespace DorneDex.Agent.Config.Controller
{
	/// <summary>
	/// The Agent Config's end of the service process channel: the service calls it back (ping,
	/// close before an upgrade or at the end of the session); App listens to CloseRequest.
	/// </summary>
	[CallbackBehavior(IncludeExceptionDetailInFaults = true)]
	public class CommandProcess : ICommandProcess
	{
		public CommandProcess()
		{
			ProcessId = Guid.NewGuid().ToString();
			CreatedAt = DateTime.Now;
		}

		public string ProcessId { get; }

		/// <summary>
		/// A configuration app: never a job's process; writes are ignored.
		/// </summary>
		public ProcessType ProcessType
		{
			get { return ProcessType.ConfigProcess; }
			set { }
		}

		public ProcessAction ProcessAction
		{
			get { return ProcessAction.Configuration; }
			set { }
		}

		public void Close(ProcessCloseCode code)
		{
			IsClosePending = true;
			CloseRequest?.Invoke(this, new CloseRequestEventArgs(code));
		}

		public bool IsClosePending { get; private set; }

		public event EventHandler<CloseRequestEventArgs> CloseRequest;

		public JobId JobId { get { return null; } set { } }
		public long? MessageId { get { return null; } set { } }
		public long? LocalBackupId { get { return null; } set { } }
		public long? BackupId { get { return null; } set { } }
		public long? BackupObjectId { get { return null; } set { } }
		public long? DownloadId { get { return null; } set { } }
		public long? RestoreId { get { return null; } set { } }

		public void Ping()
		{
			Log.Debug("Ping");
		}

		public void NotifyClientListenerModeChanged(ListenerMode listenerMode)
		{
			Log.Debug("{0}. ListenerMode: \"{1}\"", nameof(NotifyClientListenerModeChanged), listenerMode);
		}

		public DateTime CreatedAt { get; }

		private static NLog.Logger Log => LogManager.GetCurrentClassLogger();
	}
}
