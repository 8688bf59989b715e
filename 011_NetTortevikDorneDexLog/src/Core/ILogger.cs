/*
 * Logging and job-tracking contract for backups. Records are built with CreateLogRecord and
 * CreateLogParameter or through per-severity shortcuts that take up to three or four key/value
 * string pairs, a params string array or an ILogParameter array, and every log method returns an
 * ILogRecord. The job side is InitializeJob, BeginJob, DeltaJob, BackupObject,
 * BackupObjectFinished, EndJob and CancelJob, each declared next to an event named after it. The
 * contract enforces no call order between them; only the names pair begin and end steps.
 */
using System;
using System.Collections.Generic;

namespace Net.Tortevik.DorneDex.Log.Core
{
    public interface ILogger
    {
        /// <summary>
        /// Full form: the caller supplies the timestamp and must pass isForced; isDynamic defaults
        /// to false, and optional defaults are compiled into each call site, so changing them needs
        /// callers rebuilt.
        /// </summary>
        ILogRecord CreateLogRecord(DateTime timeStamp, Severity severity, string actionType, IEnumerable<ILogParameter> parameters, bool isForced, bool isDynamic = false);

        /// <summary>
        /// Same without a timestamp and with isForced optional; a call starting with a Severity can
        /// only bind here, since the other overload needs a DateTime first.
        /// </summary>
        ILogRecord CreateLogRecord(Severity severity, string actionType, IEnumerable<ILogParameter> parameters, bool isForced = false, bool isDynamic = false);
		ILogParameter CreateLogParameter(string name, string value, string additionalInfo = null);

		ILogRecord Log(ILogRecord record);
		ILogRecord Log(Severity severity, string actionType);
		/// <summary>
		/// The numbered overloads take keys and values interleaved as named pairs, up to four pairs
		/// here; more pairs need LogEx or a record built with CreateLogRecord.
		/// </summary>
		ILogRecord Log(Severity severity, string actionType, string key1, string val1);
		ILogRecord Log(Severity severity, string actionType, string key1, string val1, string key2, string val2);
		ILogRecord Log(Severity severity, string actionType, string key1, string val1, string key2, string val2, string key3, string val3);
		ILogRecord Log(Severity severity, string actionType, string key1, string val1, string key2, string val2, string key3, string val3, string key4, string val4);
        /// <summary>
        /// The Ex name keeps this params form out of the Log overload group, so it never competes
        /// with the fixed-pair overloads during overload resolution.
        /// </summary>
        ILogRecord LogEx(Severity severity, string actionType, params string[] parameters);
		ILogRecord LogDebug(string actionType, ILogParameter[] parameters);
		ILogRecord LogDebug(string actionType);
		ILogRecord LogDebug(string actionType, string key1, string val1);
		ILogRecord LogDebug(string actionType, string key1, string val1, string key2, string val2);
		ILogRecord LogDebug(string actionType, string key1, string val1, string key2, string val2, string key3, string val3);
        ILogRecord LogDebugEx(string actionType, params string[] parameters);
		/// <summary>
		/// This params form shares its name with the fixed-pair LogInfo overloads, and C# prefers a
		/// normal-form match: LogInfo("A", "k", "v") binds to the one-pair overload, while
		/// LogInfo("A", "k") has no fixed match and lands here with a one-element array.
		/// </summary>
		ILogRecord LogInfo(string actionType, params string[] parameters);
		ILogRecord LogInfo(ILogRecord logRecord, string actionType, params string[] parameters);
		ILogRecord LogInfo(string actionType);
		ILogRecord LogInfo(string actionType, string key1, string val1);
		ILogRecord LogInfo(string actionType, string key1, string val1, string key2, string val2);
		ILogRecord LogInfo(string actionType, string key1, string val1, string key2, string val2, string key3, string val3);
		ILogRecord LogInfo(string actionType, string key1, string val1, string key2, string val2, string key3, string val3, string key4, string val4);
        ILogRecord LogInfoEx(string actionType, params string[] parameters);
		/// <summary>
		/// Warning, debug and error shortcuts accept a ready ILogParameter array; LogInfo has no
		/// such overload, so info records with built parameters go through CreateLogRecord and
		/// Log(ILogRecord).
		/// </summary>
		ILogRecord LogWarning(string actionType, ILogParameter[] parameters);
		ILogRecord LogWarning(string actionType);
		ILogRecord LogWarning(string actionType, string key1, string val1);
		ILogRecord LogWarning(string actionType, string key1, string val1, string key2, string val2);
		ILogRecord LogWarning(string actionType, string key1, string val1, string key2, string val2, string key3, string val3);
		ILogRecord LogWarning(string actionType, string key1, string val1, string key2, string val2, string key3, string val3, string key4, string val4);
        ILogRecord LogWarningEx(string actionType, params string[] parameters);
		ILogRecord LogError(string actionType, ILogParameter[] parameters);
		/// <summary>
		/// Each LogError overload has a twin taking an Exception first, six of each.
		/// </summary>
		ILogRecord LogError(Exception exception, string actionType, ILogParameter[] parameters);
		ILogRecord LogError(string actionType);
		ILogRecord LogError(Exception exception, string actionType);
		ILogRecord LogError(string actionType, string key1, string val1);
		ILogRecord LogError(Exception exception, string actionType, string key1, string val1);
		ILogRecord LogError(string actionType, string key1, string val1, string key2, string val2);
		ILogRecord LogError(Exception exception, string actionType, string key1, string val1, string key2, string val2);
		ILogRecord LogError(string actionType, string key1, string val1, string key2, string val2, string key3, string val3);
		ILogRecord LogError(Exception exception, string actionType, string key1, string val1, string key2, string val2, string key3, string val3);
		ILogRecord LogError(string actionType, string key1, string val1, string key2, string val2, string key3, string val3, string key4, string val4);
		ILogRecord LogError(Exception exception, string actionType, string key1, string val1, string key2, string val2, string key3, string val3, string key4, string val4);
        ILogRecord LogErrorEx(string actionType, params string[] parameters);

        Severity Level {get; set;}

        /// <summary>
        /// Standard EventHandler event; handlers added with += stay referenced by the logger until
        /// removed with -=.
        /// </summary>
        event EventHandler<LogRecordEventArgs> OnLog;

        void BeginJob(IJobBeginRecord jobBeginRecord);
        event EventHandler<JobBeginEventArgs> OnJobBegin;

        void DeltaJob(IJobDeltaRecord jobDeltaRecord);
        event EventHandler<JobDeltaEventArgs> OnJobDelta;

        void InitializeJob(IJobRunParameters jobRunParameters);
        /// <summary>
        /// CancelJob takes only a ProcessCloseCode, no record, and its event is OnCancelJob with
        /// CloseRequestEventArgs.
        /// </summary>
        void CancelJob(ProcessCloseCode code);
        event EventHandler<CloseRequestEventArgs> OnCancelJob;
        event EventHandler<InitializeJobEventArgs> OnInitializeJob;

        /// <summary>
        /// The backup key travels beside the record because IJobEndRecord has no key property,
        /// while IJobBeginRecord does carry a BackupKey.
        /// </summary>
        void EndJob(string backupKey, IJobEndRecord jobEndRecord);
        event EventHandler<JobEndEventArgs> OnJobEnd;
        
        /// <summary>
        /// Returns a nullable long, so callers must handle null before using the result as an id.
        /// </summary>
        long? BackupObject(char backupType, IBackupObjectRecord backupObjectRecord);
        event EventHandler<BackupObjectEventArgs> OnBackupObject;

        /// <summary>
        /// Result counterpart to BackupObject, taking the same backup type char and an
        /// IBackupObjectResultRecord.
        /// </summary>
        void BackupObjectFinished(char backupType, IBackupObjectResultRecord resultRecord);
        event EventHandler<BackupObjectFinishedEventArgs> OnBackupObjectFinished;

        /// <summary>
        /// The pair takes no arguments and returns nothing, so only call order ties an End call to
        /// its Begin; putting EndForcedSection in a finally block keeps an exception from skipping
        /// it.
        /// </summary>
        void BeginForcedSection();
        void EndForcedSection();

        bool ExistImportantWarnings { get; }
    }
}
