/*
 * Implements the callback contract that a WCF service calls on this application, presenting itself
 * as a fixed configuration process. Each instance gets its own random id and creation time. The
 * process type, the action and all job-related ids are constant, and their setters discard any
 * value. Close marks the instance as pending closure and then raises CloseRequest so the
 * application can react.
 */
using System;
using Net.Tortevik.DorneDex.Context.Context.Process;
using NLog;
using System.ServiceModel;
using Net.Tortevik.DorneDex.Log.Core;
using Net.Tortevik.Client.Common.SyncToGlobalDB;

namespace DorneDex.App.Context.Controller
{
	/// <summary>
	/// Cерверная WCF конечная точка прослушивания клиентской WCF конечной точки.
	/// </summary>
	[CallbackBehavior(
			IncludeExceptionDetailInFaults = true)]
	public class CommandProcess : ICommandProcess
	{
		#region Конструкторы.

		public CommandProcess()
		{
			// A new GUID is generated for each instance, and the get-only property keeps it from
			// changing afterwards.
			this.ProcessId = Guid.NewGuid().ToString();

			// Recorded in local time, not UTC.
			this.CreatedAt = DateTime.Now;
		}

		#endregion

		#region ICommandProcess implementation.

		public string ProcessId { get; }

		public ProcessType ProcessType
		{
			get
			{
				return ProcessType.ConfigProcess;
			}
			set
			{
				// do nothing
			}
		}

		public ProcessAction ProcessAction
		{
			get
			{
				return ProcessAction.Configuration;
			}
			set
			{
				// do nothing
			}
		}

		public void Close(ProcessCloseCode code)
		{
			// The flag is set before subscribers are notified, so a handler that reads
			// IsClosePending already sees true.
			this.IsClosePending = true;

			// Уведомление подписчиков.
			this.RaiseCloseRequest(code);
		}

		public bool IsClosePending { get; private set; }

		public event EventHandler<CloseRequestEventArgs> CloseRequest;

		/// <summary>
		/// Сервис уведомляет приложение, что процесс можно закрыть.
		/// </summary>
		protected void RaiseCloseRequest(ProcessCloseCode code)
		{
            // With no subscribers, the event is skipped without error; otherwise the handlers run
            // synchronously on the calling thread.
            CloseRequest?.Invoke(this, new CloseRequestEventArgs(code));
		}

		/// <summary>
		/// These ids are always null for this kind of process, and assigned values are dropped.
		/// </summary>
		public JobId JobId { get { return null; } set { } }
		public long? MessageId { get { return null; } set { } }
		public long? LocalBackupId { get { return null; } set { } }
		public long? BackupId { get { return null; } set { } }
		public long? BackupObjectId { get { return null; } set { } }
		public long? DownloadId { get { return null; } set { } }
		public long? RestoreId { get { return null; } set { } }

		public void Ping()
		{
			// Serves as a liveness check and only writes a debug log entry.
			Log.Debug("Ping");
		}

        public void NotifyClientListenerModeChanged(ListenerMode listenerMode)
        {
            Log.Debug("{0}. ListenerMode: \"{1}\"; ProcessType: \"{2}\"; ProcessAction: \"{3}\"",
                nameof(NotifyClientListenerModeChanged), listenerMode, ProcessType, ProcessAction);
        }

        #endregion

        #region ICreationTime implementation

        public DateTime CreatedAt { get; }

		#endregion



		private static NLog.Logger Log => NLog.LogManager.GetCurrentClassLogger();
	}
}
