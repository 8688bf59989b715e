/*
 * Carries the state of one job run: inputs fixed at construction, status and backup ids set while
 * the run goes on, and cancellation. Cancel records the close code, tells the Logger, then raises
 * OnCancelled, in that order, so handlers already see ProcessCloseCode.
 * CreateCancelationTokenSource hands this object to a JobRunCancelationTokenSource.
 */
using System;
using System.Collections.Generic;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Net.Tortevik.DorneDex.Log.Core;
using System.Threading;
using Net.Tortevik.DorneDex.Job.Core;

namespace Net.Tortevik.DorneDex.Job.Business.Common.Job
{
	/// <summary>
	/// Класс с служебной информацией о задачи.
	/// </summary>
	public class JobRunInfo : IJobRunInfo
	{
        public JobRunInfo(RunMode runMode, IDbBackupType backupType, IEnumerable<string> specifiedDatabases, bool specifiedDatabasesOnly, bool isSendLogs, long? messageId, string prinoraKey)
        {
            RunMode = runMode;
            BackupType = backupType;
            // Each run gets its own Logger instance.
            Logger = new Logger();
            IsSendLogs = isSendLogs;
            MessageId = messageId;
            PrinoraKey = prinoraKey;
            // Stays null until Cancel is called.
            ProcessCloseCode = null;
            SpecifiedDatabases = specifiedDatabases;
            SpecifiedDatabasesOnly = specifiedDatabasesOnly;
            IsSendWebLog = IsSendWebLog;
        }
        /// <summary>
        /// Режим запуска задачи.
        /// </summary>
        public RunMode RunMode { get; }

		/// <summary>
		/// Статус задачи.
		/// </summary>
		public JobRunStatus RunStatus { get; set; }

		/// <summary>
		/// [Obsolete] В данном свойстве будет всегда null
		/// ИСПОЛЬЗОВАТЬ BackupIdLocal
		/// Идентификатор созданого бэкапа в таблице OUT_BACKUP.
		/// </summary>
		[Obsolete("Always null")]
		public long? LocalBackupId { get; set; }

		/// <summary>
		/// Идентификатор созданного бэкапа в таблице OUT_BACKUP.
		/// </summary>
		public long? BackupIdLocal { get; set; }

        public IDbBackupType BackupType { get; set; }

		public ILogger Logger { get; }

        public bool IsSendLogs { get; }

		public long? MessageId { get; }

		/// <summary>
		/// No guard against repeat calls: each call overwrites the code, logs again and raises
		/// OnCancelled again.
		/// </summary>
		public void Cancel(ProcessCloseCode code)
		{
			ProcessCloseCode = code;
			Logger.CancelJob(code);
			RaiseOnCancelled();
		}

		public ProcessCloseCode? ProcessCloseCode { get; private set; }

		public event EventHandler<EventArgs> OnCancelled;
		protected void RaiseOnCancelled()
		{
			OnCancelled?.Invoke(this, EventArgs.Empty);
		}

		public IEnumerable<string> SpecifiedDatabases { get; }

		public bool SpecifiedDatabasesOnly { get; }

		public string TempFolder { get; set; }

		public string PrinoraKey { get; }

		/// <summary>
		/// Each call creates a new source tied to this run.
		/// </summary>
		public CancellationTokenSource CreateCancelationTokenSource()
		{
			return new JobRunCancelationTokenSource(this);
		}

		public bool IsSendWebLog { get; set; }
	}
}
