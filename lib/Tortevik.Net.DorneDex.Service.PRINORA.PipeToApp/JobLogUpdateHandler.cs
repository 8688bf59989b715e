using System;
using System.Threading.Tasks;
using Net.Tortevik.DorneDex.Context.Context.Data;
using Net.Tortevik.DorneDex.Log.Trace;
using NLog;

namespace Tortevik.Net.DorneDex.Service.PRINORA.PipeToApp
{
	/// <summary>
	/// Tells the desktop apps that a run's log grew: while it lives, each log line the context
	/// handler traces (its AfterTraceBackupLog event, raised with the line's BackupLogInfo as
	/// sender) is pushed to the subscribed clients as UpdateJobLogDetail(job, run). A missing job or
	/// run id is sent as 0. The push runs on a task of its own and is awaited at most 3 seconds, so
	/// a slow or broken client does not hold up the logging thread for long; a failed push is
	/// logged. Disposing stops the pushes.
	/// </summary>
	public class JobLogUpdateHandler : IDisposable
	{
		private static readonly Logger Log = LogManager.GetCurrentClassLogger();

		private readonly ContextHandler _handler;
		private readonly DesktopCallbak _callback;
		private bool _disposed;

		public JobLogUpdateHandler(ContextHandler handler, DesktopCallbak callback)
		{
			_handler = handler ?? throw new ArgumentNullException(nameof(handler));
			_callback = callback ?? throw new ArgumentNullException(nameof(callback));
			_handler.AfterTraceBackupLog += OnAfterTraceBackupLog;
		}

		private void OnAfterTraceBackupLog(object sender, EventArgs e)
		{
			var backupLogInfo = sender as BackupLogInfo;
			var backupId = backupLogInfo?.LocalBackupId ?? 0;
			var jobId = backupLogInfo?.LocalJobId ?? 0;

			Log.Debug("{0}. JobId: \"{1}\"; BackupId \"{2}\"", nameof(OnAfterTraceBackupLog), jobId, backupId);

			var invokeTask = new Task(() => _callback.UpdateJobLogDetail(jobId, backupId));
			invokeTask.ContinueWith(task => Log.Error(task.Exception, nameof(OnAfterTraceBackupLog)), TaskContinuationOptions.OnlyOnFaulted);
			invokeTask.Start();
			try
			{
				invokeTask.Wait(3000);
			}
			catch (AggregateException)
			{
				// Logged by the continuation.
			}

			Log.Debug("{0}. Return", nameof(OnAfterTraceBackupLog));
		}

		public void Dispose()
		{
			if (_disposed)
			{
				return;
			}

			_disposed = true;
			_handler.AfterTraceBackupLog -= OnAfterTraceBackupLog;
		}
	}
}
