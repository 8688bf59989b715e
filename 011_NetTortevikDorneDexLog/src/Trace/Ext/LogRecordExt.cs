/*
 * Maps the record interfaces of the core log layer onto the serializable info classes used at the
 * service boundary. Values that records do not carry (backup id, local backup id, backup key,
 * local job id) come in as arguments. Conversions nest: a job end converts its mail log settings
 * and next schedule point, mail log settings convert SMTP and failure-condition data, a backup
 * object converts each of its files, and a log record converts each of its parameters. The
 * schedule-point and failure-condition conversions return the input itself when it already is the
 * concrete class. GetMessageText goes the other way and hands a log entry's parameters to the core
 * message builder.
 */
using System.Collections.Generic;
using System.Linq;

using Net.Tortevik.DorneDex.Log.Core;
using Net.Tortevik.DorneDex.Log.Core.Ext;

namespace Net.Tortevik.DorneDex.Log.Trace.Ext
{
    public static class LogRecordExt
    {
        public static JobBeginInfo ToServiceInfo(this IJobBeginRecord jobBeginRecord)
        {
            // The backup key goes in through the constructor. A null password becomes an empty
            // string, and the empty-list and quiet flags are always false whatever the record
            // holds.
            JobBeginInfo ret = new JobBeginInfo( jobBeginRecord.BackupKey )
                               {
                                JobId              = jobBeginRecord.JobId,
                                MessageId          = jobBeginRecord.MessageId,
                                BackupType         = jobBeginRecord.BackupType,
                                BeginAt            = jobBeginRecord.BeginAt,
                                Mode               = jobBeginRecord.Mode,
                                PrinoraKey             = jobBeginRecord.PrinoraKey,
                                Password           = jobBeginRecord.Password ?? string.Empty,
                                OutputFileFormat   = jobBeginRecord.OutputFileFormat,
                                IsEncrypted        = jobBeginRecord.IsEncrypted,
                                IsEmptyDbList      = false,
                                IsEmptyDestinsationList = false,
                                IsQuiet            = false
                               };
            return ret;
        }


        /// <summary>
        /// Backup id, local backup id and key come from the arguments; every other value is read
        /// from the record.
        /// </summary>
        public static JobEndInfo ToServiceInfo(this IJobEndRecord jobEndRecord,
                                               long?              backupId,
                                               long               localBackupId,
                                               string backupKey)
        {
            // The ?. calls leave MailLogInfo and NextScheduledBackup null when the record has
            // none, instead of converting.
            var jobEndRet = new JobEndInfo()
                            {
                             BackupId    = backupId,
                             LocalBackupId      = localBackupId,
                             BackupKey  = backupKey,
                             JobId       = jobEndRecord.JobId,
                             JobName     = jobEndRecord.JobName,
                             IsSuccess   = jobEndRecord.IsSuccess,
                             Status      = jobEndRecord.Status,
                             EndAt       = jobEndRecord.EndAt,
                             Size        = jobEndRecord.Size,
                             ArchiveSize = jobEndRecord.ArchiveSize,
                             MailLogInfo = jobEndRecord.BackupMailLogInfo?.ToServiceInfo(),
                             NextScheduledBackup = jobEndRecord.NextScheduledBackup?.ToServiceInfo(),
                             FullBackupTypes     = jobEndRecord.FullBackupTypes,
                             MaxKeepTimeSpan     = jobEndRecord.MaxKeepTimeSpan
                            };

            return jobEndRet;
        }


        /// <summary>
        /// When the object already is a BackupSchedulePointInfo it is returned as is, not copied,
        /// so changes through the result show on the source. Any other implementation gets a new
        /// object with only BackupTime and BackupType. A null argument reaches the new branch and
        /// throws when BackupTime is read; the caller at JobEndInfo guards with ?.
        /// </summary>
        public static BackupSchedulePointInfo ToServiceInfo(this IBackupSchedulePointInfo info)
            => info as BackupSchedulePointInfo ??
               new BackupSchedulePointInfo
               {
                BackupTime = info.BackupTime,
                BackupType = info.BackupType
               };


        /// <summary>
        /// Copies Enabled and ServiceName; the SMTP and failure-condition parts are converted only
        /// when present and otherwise stay null.
        /// </summary>
        public static BackupMailLogInfo ToServiceInfo(this IBackupMailLogInfo info)
        {
            BackupMailLogInfo ret = new BackupMailLogInfo
                                    {
                                     Enabled           = info.Enabled,
                                     ServiceName       = info.ServiceName,
                                     SmtpInfo          = info.SmtpInfo?.ToServiceInfo(),
                                     FailureMailCondition = info.FailureMailCondition?.ToServiceInfo()
                                    };

            return ret;
        }


        /// <summary>
        /// Same pattern as the schedule-point conversion: an existing FailureMailCondition is
        /// returned itself, and anything else is copied field by field into a new one.
        /// </summary>
        public static FailureMailCondition ToServiceInfo(this IFailureMailCondition value) => value as FailureMailCondition ??
                                                                                              new FailureMailCondition
                                                                                              {
                                                                                               Enabled      = value.Enabled,
                                                                                               FailureCount = value.FailureCount,
                                                                                               Interval     = value.Interval
                                                                                              };


        /// <summary>
        /// Always builds a new object and copies only the two addresses, with no reuse check.
        /// </summary>
        public static SmtpInfo ToServiceInfo(this ISmtpInfo smtpInfo)
        {
            SmtpInfo ret = new SmtpInfo
                           {
                            MailTo   = smtpInfo.MailTo,
                            MailFrom = smtpInfo.MailFrom
                           };
            return ret;
        }


        /// <summary>
        /// Note the argument order, local id first and then the global id, which matches the
        /// result-record conversion.
        /// </summary>
        public static BackupObjectInfo ToServiceInfo(this IBackupObjectRecord backupObjectRecord,
                                                     long                     localBackupId,
                                                     long?                    backupId)
        {
            BackupObjectInfo ret = new BackupObjectInfo
                                   {
                                    LocalBackupId     = localBackupId,
                                    BackupId          = backupId,
                                    ObjectType        = backupObjectRecord.ObjectType,
                                    ObjectName        = backupObjectRecord.ObjectName,
                                    OriginalObjectName = backupObjectRecord.OriginalObjectName,
                                    FullObjectName    = backupObjectRecord.FullObjectName,
                                    DestinationId     = backupObjectRecord.DestinationId,
                                    Folder            = backupObjectRecord.Folder,
                                    IsSuccess         = backupObjectRecord.IsSuccess,
                                    BackupAt          = backupObjectRecord.BackupAt,
                                    BackupObjectKey   = backupObjectRecord.BackupObjectKey,
                                    Size              = backupObjectRecord.Size,
                                    ArchiveSize       = backupObjectRecord.ArchiveSize,
                                    DatabaseHash      = backupObjectRecord.DatabaseHash,
                                    LastBinLog        = backupObjectRecord.LastBinLog
                                   };

            // Without file infos, ObjectFileInfos keeps its default. Otherwise each file is
            // converted and the sequence is turned into an array right away.
            if ( backupObjectRecord.BackupObjectFileInfos != null )
                ret.ObjectFileInfos = backupObjectRecord.BackupObjectFileInfos.Select( x => x.ToServiceInfo() ).ToArray();

            return ret;
        }


        /// <summary>
        /// Builds the per-object result with the same two caller-supplied ids. It has no nested
        /// collections, so nothing else is converted.
        /// </summary>
        public static BackupObjectResultInfo ToServiceInfo(this IBackupObjectResultRecord resultRecord,
                                                           long                           localBackupId,
                                                           long?                          backupId) =>
            new BackupObjectResultInfo
            {
             LocalBackupId         = localBackupId,
             BackupId      = backupId,
             ObjectType    = resultRecord.ObjectType,
             ObjectName    = resultRecord.ObjectName,
             OriginalObjectName    = resultRecord.OriginalObjectName,
             FullObjectName    = resultRecord.FullObjectName,
             BackupAt      = resultRecord.BackupAt,
             IsSuccess     = resultRecord.IsSuccess,
             Status        = resultRecord.Status,
             BackupObjectResultKey = resultRecord.BackupObjectResultKey,
             DetailInfo    = resultRecord.DetailInfo,
             DatabaseHash  = resultRecord.DatabaseHash,
             LastBinLog    = resultRecord.LastBinLog
            };


        public static ObjectFileInfo ToServiceInfo(this IBackupObjectFileInfo backupObjectFileInfo)
        {
            // The record's Id is stored as OutId.
            return new ObjectFileInfo
                   {
                    FileName = backupObjectFileInfo.FileName,
                    OutId    = backupObjectFileInfo.Id,
                    Exist    = backupObjectFileInfo.Exist,
                    FileSize = backupObjectFileInfo.FileSize
                   };
        }


        public static BackupLogInfo ToServiceInfo(this ILogRecord logRecord,
                                                  int            localJobId,
                                                  long           localBackupId,
                                                  long?          backupId)
        {
            // Severity is cast through byte, so the numeric value carries over and names are not
            // matched: a record severity of 2 becomes the Severity with value 2. A null parameter
            // list stays null, and TimeStamp becomes CreatedAt.
            BackupLogInfo ret = new BackupLogInfo
                                {
                                 LocalJobId    = localJobId,
                                 LocalBackupId = localBackupId,
                                 BackupId      = backupId,
                                 ActionType    = logRecord.ActionType,
                                 Parameters    = logRecord.Parameters?.Select( x => x.ToServiceInfo() )
                                                          .ToArray(),
                                 CreatedAt  = logRecord.TimeStamp,
                                 Severity      = (Severity) (byte) logRecord.Severity,
                                 BackupLogKey  = logRecord.BackupLogKey,
                                 IsForced      = logRecord.IsForced,
                                 IsDynamic     = logRecord.IsDynamic
                                };
            return ret;
        }


        /// <summary>
        /// Copies the name, value and extra info of a single log parameter.
        /// </summary>
        public static BackupLogParameter ToServiceInfo(this ILogParameter logParameter) => new BackupLogParameter
                                                                                           {
                                                                                            Name           = logParameter.Name,
                                                                                            Value          = logParameter.Value,
                                                                                            AdditionalInfo = logParameter.AdditionalInfo
                                                                                           };


        public static string GetMessageText( this BackupLogInfo logInfo )
        {
            // Each parameter becomes a name/value pair with AdditionalInfo dropped, and duplicate
            // names stay as separate pairs. Select is lazy, so the pairs are produced only when
            // the core method enumerates them, and a null list passes on as null.
            IEnumerable<KeyValuePair<string, string>> parameters = logInfo.Parameters?.Select( x =>  new KeyValuePair<string, string>( x.Name, x.Value ) );

            // The namespace prefix is needed because an unqualified LogRecordExt here would
            // resolve to this class rather than the core one.
            return Core.Ext.LogRecordExt.GetMessageText( logInfo.ActionType, parameters );
        }


        /// <summary>
        /// Builds an end record from a header row. Only ids, success, status, sizes and end time
        /// are set; job name, mail and schedule data keep their defaults.
        /// </summary>
        public static JobEndInfo CreateJobEndInfo(this JobBackupHeaderRecord record)
        {
            // global:: resolves JobId from the root namespace, not from the enclosing one. A null
            // BackupStatus becomes the status with numeric value 0; any other value is cast by
            // number, so 3 gives (BackupStatus)3.
            JobEndInfo ret = new JobEndInfo
                             {
                              LocalBackupId      = record.LocalBackupId,
                              BackupId    = record.BackupId,
                              JobId       = new global::Net.Tortevik.Client.Common.SyncToGlobalDB.JobId( record.LocalId, record.GlobalId ),
                              IsSuccess   = record.IsSuccess,
                              Status      = (BackupStatus) (record.BackupStatus ?? 0),
                              Size        = record.Size,
                              ArchiveSize = record.ArchiveSize,
                              EndAt       = record.EndTime
                             };
            return ret;
        }
    }
}
