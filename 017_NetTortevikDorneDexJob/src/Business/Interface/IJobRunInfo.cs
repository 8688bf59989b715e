/*
 * State of one job run: how it started, its status, backup type, logger and log-sending options,
 * the databases it is limited to, its temp folder and cancellation. Cancel takes a close code;
 * ProcessCloseCode is nullable, and OnCancelled is the matching event.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Net.Tortevik.DorneDex.Job.Business.Common.Job;
using Net.Tortevik.DorneDex.Log.Core;

namespace Net.Tortevik.DorneDex.Job.Business.Interface
{
    public interface IJobRunInfo
    {
        RunMode RunMode { get; }
        JobRunStatus RunStatus { get; set; }
        [Obsolete("Always null")]
        long? LocalBackupId { get; set; }
        long? BackupIdLocal { get; }
        IDbBackupType BackupType { get; set; }
        ILogger Logger { get; }
        bool IsSendLogs { get; }
        bool IsSendWebLog { get; set; }
        long? MessageId { get; }

        void Cancel(ProcessCloseCode code);
        ProcessCloseCode? ProcessCloseCode { get; }
        event EventHandler<EventArgs> OnCancelled;

        IEnumerable<string> SpecifiedDatabases { get; }
        bool SpecifiedDatabasesOnly { get; }

        string TempFolder { get; set; }
        string PrinoraKey { get; }

        /// <summary>
        /// Returns a CancellationTokenSource, which is disposable.
        /// </summary>
        CancellationTokenSource CreateCancelationTokenSource();
    }
}
