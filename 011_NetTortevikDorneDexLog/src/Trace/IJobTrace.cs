/*
 * Defines a WCF service contract for reporting and querying backup job activity: starting,
 * updating and ending job runs, sending emails, notifications and web logs, tracing backup and
 * restore objects and logs, reading schedules and backup listings, and keeping local backup file
 * and header records. Job-level lookups are keyed by JobId, while per-run records take long backup
 * or local backup ids. The interface holds no state and enforces no order between calls such as
 * BeginJob, DeltaJob and EndJob. Only members marked as operations can be reached through the
 * service.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Log.Backup;
using Net.Tortevik.DorneDex.Log.Core;
using Net.Tortevik.DorneDex.Log.Notification;
using Net.Tortevik.DorneDex.Log.Routines;
using Net.Tortevik.DorneDex.Log.Prinora;
using Net.Tortevik.DorneDex.Log.Prinora.License;
using Net.Tortevik.DorneDex.Log.Prinora.SubscriptionFeature;
using Net.Tortevik.DorneDex.Messages.Data.Destination;
using Net.Tortevik.DorneDex.Messages.Data.Job;
using Net.Tortevik.PRINORA.Defs.Def;
using Net.Tortevik.DorneDex.Log.RestoreJob;

namespace Net.Tortevik.DorneDex.Log.Trace
{
    /// <summary>
    /// ServiceContract turns each OperationContract member into a remote operation named after its
    /// method, so operation names must stay unique across the interface and renaming a method
    /// changes the wire contract that clients depend on.
    /// </summary>
    [ServiceContract]
    public interface IJobTrace
    {
        [OperationContract]
        LicenseInfo GetLicenseInfo();

        /// <summary>
        /// The attribute sits on the getter alone, so the property is exposed as a read-only
        /// operation; a setter added later would stay local unless it is marked as well.
        /// </summary>
        bool HasJobs { [OperationContract]get; }

        [OperationContract]
        JobRunParameters BeginJob(JobBeginInfo beginInfo, bool forceNotifyServer = false);

        [OperationContract]
        void DeltaJob(long backupId, BackupRecordDeltaInfo delta);

        [OperationContract]
        JobPlanViolationsInfo GetJobPlanViolations(JobId jobId);

        /// <summary>
        /// Both backup ids are nullable, so a caller can pass null for either or both.
        /// </summary>
        [OperationContract]
        ValidateResultInfo[] ValidateEmailAddresses(JobId jobId, bool isSuccess, long? backupId, long? localBackupId);

        [OperationContract]
        JobEndResult EndJob(JobEndInfo endInfo);

        [OperationContract]
        SendEmailResultInfo[] SendEmail(JobEndInfo endInfo, string[] email);

        [OperationContract]
        void TraceFailSendEmail(long backupId, SendEmailResultInfo emailResultInfo);

        [OperationContract]
        JobNotificationChannelDataInfo[] GetJobNotificationChannels(JobId jobId);

        [OperationContract]
        NotificationChannelDataInfo GetNotificationChannelData(int notificationChannelId);

        [OperationContract]
        SendNotificationResultInfo SendNotification(JobEndInfo endInfo, int notificationChannelId);

        [OperationContract]
        SendWebLogResultInfo SendToWebLog(long backupId);

        [OperationContract]
        void ForbiddenSendWebLog(long backupId);

        /// <summary>
        /// Unlike the restore tracing operations below, this returns a nullable id, so callers must
        /// handle a call that yields no id.
        /// </summary>
        [OperationContract]
        long? TraceBackupObject(JobId jobId, char backupType, BackupObjectInfo objectInfo);

        [OperationContract]
        long TraceRestoreObjectInfo(RestoreObjectInfo restoreObjectInfo);

        [OperationContract]
        long TraceRestorePoint(RestorePointInfo restorePointInfo);

        [OperationContract]
        long TraceRestoreFile(RestoreFileInfo restoreFileInfo);

        [OperationContract]
        void TraceRestoreRunInfo(RestoreRunInfo restoreInfo);

        [OperationContract]
        void TraceBackupLog(BackupLogInfo logInfo);

        [OperationContract]
        void TraceBackupLogs(BackupLogInfo[] logInfos);

        [OperationContract]
        BackupObjectResultInfo[] GetBackupObjectResults(JobId jobId, ObjectType objectType);

        [OperationContract]
        BackupObjectResultInfo GetBackupObjectResult(JobId jobId, ObjectType objectType, string objectName, char backupType);

        [OperationContract]
        void TraceBackupObjectResult(JobId jobId, char backupType, BackupObjectResultInfo resultInfo);

        [OperationContract]
        string Ping(string data);

        [OperationContract]
        void PostData(string requestId, string[] lines);

        /// <summary>
        /// Having no OperationContract, this event is not part of the service contract: remote
        /// clients cannot subscribe to it, and only code holding the implementing object can.
        /// </summary>
        event EventHandler<PostDataEventArgs> OnPostData;

        [OperationContract]
        JobShortInfo GetJobShortInfo(JobId jobId);

        [OperationContract]
        JobDataInfo GetJobDataInfo(JobId jobId, bool withSchedule, bool reload);

        [OperationContract]
        DestinationDataInfo GetDestinationDataInfo(DestinationId destinationId);

        [OperationContract]
        BackupSchedulePointInfo GetNextExecution(JobId jobId);

        [OperationContract]
        BackupSchedulePointInfo[] GetNextExecutionList(JobId jobId, DateTime? after);

        [OperationContract]
        ObjectBackupResult[] GetLastObjectBackupResults(JobId jobId,  byte[] objectTypes, string objectName,
            char[] backupTypes, int[] destinationIds);

        [OperationContract]
        DateTime? GetLastBackupAt(JobId jobId);

        [OperationContract]
        void CleanupLastObjectBackupResults(JobId jobId, IEnumerable<string> databases);

        [OperationContract]
        string GetScheduleStr(JobId jobId);

        [OperationContract]
        JobTriggerDataInfo[] GetJobTriggersStr(JobId jobId, short triggerTypeId);

        [OperationContract]
        BackupItemInfo[] GetBackupItems(BackupListRequest request);

        [OperationContract]
        BackupItemInfo GetBackupItem(BackupItemRequest request);

        [OperationContract]
        string[] GetLastDbList(BackupObjectType backupObjectType, DateTime startDate, DateTime endDate);

        [OperationContract]
        ApplicationType GetApplicationType();

        [OperationContract]
        SubscriptionFeatures GetSubscriptionFeatures(JobId jobId);

        [OperationContract]
        bool? GetWebLogDefaultValue();

        [OperationContract]
        ImportJobResponse ImportJob(string secretKey, ImportJobRequest request);

        [OperationContract]
        void SendJobRunsTooLongAlert(IEnumerable<string> emailAddresses, SendJobRunsTooLongAlertRequest request);

        [OperationContract]
        void SaveLocalBackupFile(LocalBackupFileInfo fileInfo);

        [OperationContract]
        LocalBackupFileInfo[] LoadLocalBackupFiles(JobId jobId, long? backupId);

        [OperationContract]
        void TraceDeleteLocalBackupFile(string pathToFile);

        [OperationContract]
        void DeleteJob(JobId jobId);

        [OperationContract]
        bool CheckForcedUpdate();

        /// <summary>
        /// objectType is a raw byte here, while GetBackupObjectResults takes the ObjectType enum,
        /// so callers must convert between the two forms themselves.
        /// </summary>
        [OperationContract]
        BackupObjectInfo LoadBackupObjectInfo(long localBackupId, DestinationId destinationId, byte objectType, string objectName);

        [OperationContract]
        void SaveLastBackup(LastBackupStartInfo info);

        [OperationContract]
        void ResetLastBinLogData(ResetBackupObjectRequest request);

        /// <summary>
        /// runMode and backupTypes are plain byte and char codes rather than enums, so the contract
        /// does not restrict which values a caller may send.
        /// </summary>
        [OperationContract]
        LastBackupStartInfo[] LoadLastBackupStartInfos(JobId jobId, byte runMode, char[] backupTypes);

        [OperationContract]
        EvaluateBackupTypeResponse EvaluateBackupType(JobId jobId, byte runMode, char backupType);

        [OperationContract]
        void TraceNextBackupInfo(BackupSchedulePointInfo2 backupSchedulePoint);

        /// <summary>
        /// jobBackupContent defaults to null for C# callers of this interface, so it can be left
        /// out when only the backup id, the endJob flag and endInfo are supplied.
        /// </summary>
        [OperationContract]
        void UploadJobBackup(long localBackupId, bool endJob, JobEndInfo endInfo, JobBackupContentInfo jobBackupContent = null);

        [OperationContract]
        void SetIsQuietBackup(long localBackupId, bool isQuiet);

        [OperationContract]
        JobBackupHeaderRecord GetBackupHeaderRecord(long localBackupId);

        [OperationContract]
        void SaveBackupHeaderRecord(JobBackupHeaderRecord record);
    }
}
