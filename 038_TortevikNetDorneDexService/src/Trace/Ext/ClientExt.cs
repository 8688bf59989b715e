/*
 * Converts the service's local backup trace records into the web client's data contracts
 * (ToWebData) and turns a few web types back into local ones (ToLocalData), all as static
 * extension methods. The larger converters build their result by calling the smaller ones: the
 * job-end mapper uses the status, mail-log and schedule-point converters, the object mapper uses
 * the file converter, and the log-record mappers use the severity, entry-type and parameter
 * converters. Nullable database ids are sent as 0, and most optional nested parts stay null. The
 * class keeps no state; its only side effect is logging when a Windows event message cannot be
 * hashed.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using NLog;
using Net.Tortevik.DorneDex.Context;
using Net.Tortevik.DorneDex.Tools;
using Net.Tortevik.DorneDex.Web.Client.ClientTrace;
using Net.Tortevik.DorneDex.Web.Client.JobTrace;
using Log = Net.Tortevik.DorneDex.Log;
using Web = Net.Tortevik.DorneDex.Web;
using LocalWinEventLogEntryType = Net.Tortevik.DorneDex.Defs.Model.WinEventLogEntryType;

namespace Tortevik.Net.DorneDex.Service.Trace.Ext
{
    /// <summary>
    /// Расширения для данных по журналированию клиента
    /// </summary>
    public static class ClientExt
    {
        /// <summary>
        /// Журнал запуска задачи
        /// </summary>
        public static JobBeginInfo ToWebData(this Log.Trace.JobBeginInfo beginInfo)
        {
            // Copies the record field by field; JobId is required and its GlobalId is read
            // directly, while a missing JobCredentialsId becomes a null global id instead of
            // throwing.
            return new JobBeginInfo
            {
                BackupKey = beginInfo.BackupKey,
                MessageId = beginInfo.MessageId,
                BackupType = beginInfo.BackupType,
                BeginAt = beginInfo.BeginAt,
                JobId = beginInfo.JobId.GlobalId,
                Mode = beginInfo.Mode.ToWebData(),
                JobCredentialsId = beginInfo.JobCredentialsId?.GlobalId,
                IsEncrypted = beginInfo.IsEncrypted
            };
        }

        /// <summary>
        /// Режим запуска
        /// </summary>
        public static BackupMode ToWebData(this Log.Trace.BackupMode mode)
        {
            // An enum-to-enum cast keeps the underlying number, so this relies on both BackupMode
            // enums using the same values; a value not defined in the web enum passes through
            // unchanged and unchecked.
            return (BackupMode) mode;
        }

        /// <summary>
        /// Журнал окончания задачи
        /// </summary>
        public static JobEndInfo ToWebData(this Log.Trace.JobEndInfo endInfo)
        {
            // A null BackupId is sent as 0, so the receiver cannot tell "no database id" from an
            // id of 0.
            return new JobEndInfo
            {
                ArchiveSize = endInfo.ArchiveSize,
                BackupId = endInfo.BackupId ?? 0,
                IsSuccess = endInfo.IsSuccess,
                Status = endInfo.Status.ToWebData(),
                JobId = endInfo.JobId.GlobalId,
                Size = endInfo.Size,
                EndAt = endInfo.EndAt,
                MailLogInfo = endInfo.MailLogInfo?.ToWebData(endInfo.IsSuccess),
                NextScheduledBackup = endInfo.NextScheduledBackup?.ToWebData(),
                NextScheduledBackup2 = endInfo.NextScheduledBackup2?.ToWebData()
            };
        }

        /// <summary>
        /// Состояние бэкапа
        /// </summary>
        public static BackupStatus ToWebData(this Log.Trace.BackupStatus status)
        {
            // Like the mode cast, this keeps the numeric value and assumes both BackupStatus enums
            // are numbered alike.
            return (BackupStatus) status;
        }

        /// <summary>
        /// Состояние бэкапа
        /// </summary>
        public static Log.Trace.BackupStatus ToLocalData(this BackupStatus status)
        {
            // Goes through int and then byte because the local enum is byte-sized; in an unchecked
            // context only the low 8 bits survive, so a web value of 256 would become 0 here.
            return (Log.Trace.BackupStatus)(byte)(int)status;
        }

        /// <summary>
        /// Информация о журнале отправки сообщений об ошибках
        /// </summary>
        public static BackupMailLogInfo ToWebData(this Log.Trace.BackupMailLogInfo info, bool isSuccess)
        {
            // SmtpInfo stays null when the local one is null.
            return new BackupMailLogInfo
            {
                Enabled = info.Enabled,
                ServiceName = info.ServiceName,
                SmtpInfo = info.SmtpInfo?.ToWebData(),
                FailureMailCondition = isSuccess
                    ? null
                    : info.FailureMailCondition?.ToWebData()
            };
        }

        /// <summary>
        /// Условие отправки почты при неуспешном бэкапе
        /// </summary>
        public static FailureMailCondition ToWebData(this Log.Trace.FailureMailCondition condition)
        {
            return new FailureMailCondition
            {
                Enabled = condition.Enabled,
                FailureCount = condition.FailureCount,
                Interval = condition.Interval
            };
        }

        /// <summary>
        /// Информация о SMTP-сервере
        /// </summary>
        public static SmtpInfo ToWebData(this Log.Trace.SmtpInfo smtpInfo)
        {
            return new SmtpInfo
            {
                MailFrom = smtpInfo.MailFrom,
                MailTo = smtpInfo.MailTo
            };
        }

        /// <summary>
        /// Информация об объекте бэкапа
        /// </summary>
        public static BackupObjectInfo ToWebData(this Log.Trace.BackupObjectInfo objectInfo)
        {
            // A null BackupId is sent as 0; OriginalObjectName, not any other name field, fills
            // ObjectName.
            var webData = new BackupObjectInfo
            {
                BackupAt = objectInfo.BackupAt,
                BackupId = objectInfo.BackupId ?? 0,
                DestinationId = objectInfo.DestinationId.GlobalId,
                Folder = objectInfo.Folder,
                IsSuccess = objectInfo.IsSuccess,
                ObjectName = objectInfo.OriginalObjectName,
                ObjectType = objectInfo.ObjectType,
                Size = objectInfo.Size,
                ArchiveSize = objectInfo.ArchiveSize,
                BackupObjectKey = objectInfo.BackupObjectKey
            };

            // When the local file list is null, ObjectFileInfos is left at whatever default the
            // web type gives it, not set to an empty array.
            if (objectInfo.ObjectFileInfos != null)
                webData.ObjectFileInfos = objectInfo.ObjectFileInfos.Select((x) => x.ToWebData()).ToArray();

            return webData;
        }

        /// <summary>
        /// Информация о файле в бэкапе объекта
        /// </summary>
        public static ObjectFileInfo ToWebData(this Log.Trace.ObjectFileInfo fileInfo)
        {
            // A missing BackupObjectFileId is sent as 0, matching the other backup id mappings.
            return new ObjectFileInfo
            {
                BackupObjectFileId = fileInfo.BackupObjectFileId ?? 0,
                FileName = fileInfo.FileName,
                Exist = fileInfo.Exist,
                OutId = fileInfo.OutId,
                FileSize = fileInfo.FileSize
            };
        }

        /// <summary>
        /// Запись журнала резервного копирования
        /// </summary>
        public static BackupLogInfo ToWebData(this Log.Trace.BackupLogInfo logInfo)
        {
            // Parameters stays null when the local list is null; each parameter value is shortened
            // by the parameter converter.
            return new BackupLogInfo
            {
                ActionType = logInfo.ActionType,
                BackupId = logInfo.BackupId ?? 0,
                CreatedAt = logInfo.CreatedAt,
                Parameters = logInfo.Parameters?.Select((x) => x.ToWebData()).ToArray(),
                Severity = logInfo.Severity.ToWebData(),
                BackupLogKey = logInfo.BackupLogKey
            };
        }

        /// <summary>
        /// Уровень события
        /// </summary>
        public static Severity ToWebData(this Log.Trace.Severity severity)
        {
            // Maps by name rather than by cast, so the two Severity enums may number their members
            // differently.
            switch(severity)
            {
                case global::Net.Tortevik.DorneDex.Log.Trace.Severity.Info:
                    return Severity.Info;
                case global::Net.Tortevik.DorneDex.Log.Trace.Severity.Warning:
                    return Severity.Warning;
                case global::Net.Tortevik.DorneDex.Log.Trace.Severity.Error:
                    return Severity.Error;
                case global::Net.Tortevik.DorneDex.Log.Trace.Severity.Debug:
                    return Severity.Debug;
            }

            // Any severity not listed above, including an undefined numeric value, is reported as
            // Info.
            return Severity.Info;
        }

        /// <summary>
        /// Параметр записи журнала резервного копирования
        /// </summary>
        public static BackupLogParameter ToWebData(this Log.Trace.BackupLogParameter logParameter)
        {
            // The value is cut down to the routines database's MaxLogRecordParamLength using the
            // End truncation mode, so long parameter values fit the stored column limit.
            return new BackupLogParameter
            {
                Name = logParameter.Name,
                Value = StringTools.TruncateString(logParameter.Value, global::Net.Tortevik.DorneDex.Context.Context.Data.RoutinesDatabaseHandler.MaxLogRecordParamLength, StringTools.StringTruncateMode.End)
            };
        }
        
        /// <summary>
        /// Запрос выполнения задачи
        /// </summary>
        public static Log.Trace.JobRunParameters ToLocalData(this JobRunParameters runParameters, string backupKey, long localBackupId)
        {
            // The web request supplies only the server-side BackupId; the backup key and the local
            // journal id come from the caller.
            return new Log.Trace.JobRunParameters(backupKey, runParameters.BackupId, localBackupId);
        }

        /// <summary>
        /// Расписание нарушение задачи
        /// </summary>
        public static Log.Trace.JobPlanViolationsInfo ToLocalData(this JobPlanViolationsInfo violations)
        {
            // Copies the violation list reference and the server's UTC time unchanged.
            return new Log.Trace.JobPlanViolationsInfo
            {
                JobPlanViolations = violations.JobPlanViolations,
                ServerTimeUTC = violations.ServerTimeUTC
            };
        }

        /// <summary>
        /// Ограничения для задачи
        /// </summary>
        public static JobLimits ToWebData(this Log.Trace.JobLimits jobLimits)
        {
            return new JobLimits
            {
                MaxDatabases = jobLimits.MaxDatabases
            };
        }

        /// <summary>
        /// Ограничения для задачи
        /// </summary>
        public static Log.Trace.JobLimits ToLocalData(this JobLimits jobLimits)
        {
            return new Log.Trace.JobLimits
            {
                MaxDatabases = jobLimits.MaxDatabases
            };
        }

        /// <summary>
        /// Точка расписания
        /// </summary>
        public static BackupSchedulePointInfo ToWebData(this Log.Trace.BackupSchedulePointInfo pointInfo)
        {
            return new BackupSchedulePointInfo
            {
                BackupType = pointInfo.BackupType,
                BackupTime = pointInfo.BackupTime
            };
        }

        /// <summary>
        /// Точка расписания
        /// </summary>
        public static Log.Trace.BackupSchedulePointInfo ToLocalData(BackupSchedulePointInfo pointInfo)
        {
            // This method has no this modifier, so it is not an extension method and must be
            // called as ClientExt.ToLocalData(pointInfo).
            return new Log.Trace.BackupSchedulePointInfo
            {
                BackupType = pointInfo.BackupType,
                BackupTime = pointInfo.BackupTime
            };
        }

        /// <summary>
        /// Запись журнала Windows
        /// </summary>
        public static WinEventLogRecord ToWebData(this Log.Trace.WindowsEventLogRecord logRecord)
        {
            // Copies the plain fields, then fills MessageHash and Parameters below.
            WinEventLogRecord webData = new WinEventLogRecord
            {
                EntryType = logRecord.LogEntryType.ToWebData(),
                EventId = logRecord.EventId,
                Message = logRecord.Message,
                StackTrace = logRecord.StackTrace,
                Visible = logRecord.Visible,
                Details = logRecord.Details
            };

            // хеш-сумма
            if ((logRecord.MessageHash == null || logRecord.MessageHash.Length == 0)
                && !String.IsNullOrEmpty(logRecord.Message))
            {
                string srcMessage = logRecord.Message;
                // Tracks whether the scan is currently inside a double-quoted part of the message.
                bool quot = false;

                // Any failure while building or hashing the text is logged and swallowed, leaving
                // MessageHash unset, so one bad record does not stop the conversion.
                try
                {
                    StringBuilder textBuilder = new StringBuilder(srcMessage.Length);

                    // исключить данные в кавычках
                    foreach (char chr in srcMessage)
                    {
                        if (chr == '\"')
                            quot = !quot;
                        else
                        {
                            if (!quot)
                                textBuilder.Append(chr);
                        }
                    }

                    // посчитать хеш-сумму
                    using (var sha = new SHA256CryptoServiceProvider())
                    {
                        // Encoding.Unicode gives UTF-16 little-endian bytes, so the same text
                        // always yields the same SHA-256 hash; the receiver must use the same
                        // encoding to match it.
                        using(MemoryStream byteStm = new MemoryStream(Encoding.Unicode.GetBytes(textBuilder.ToString())))
                            webData.MessageHash = sha.ComputeHash(byteStm);
                    }
                }
                catch (Exception exception)
                {
                    // Log here is the private logger property below, not the Log namespace alias.
                    Log.Error(exception, "{0}. Failed to create \"{1}\"", "ToWebData", "WinEventLogRecord");
                }
            }
            else
            {
                webData.MessageHash = logRecord.MessageHash;
            }

            // параметры
            if (logRecord.Parameters != null && logRecord.Parameters.Length > 0)
            {
                // Parameters is set only when there is at least one, so both a null and an empty
                // local list leave the web field at its default.
                webData.Parameters = logRecord.Parameters.Select((x) => x.ToWebData()).ToArray();
            }
            
            return webData;
        }
        
        /// <summary>
        /// Параметр записи журнала Windows
        /// </summary>
        public static WinEventLogParameter ToWebData(this Log.Core.LogParameter parameter)
        {
            // Name and value are copied as they are, with no truncation, unlike backup log
            // parameters.
            return new WinEventLogParameter
            {
                Name = parameter.Name,
                Value = parameter.Value
            };
        }

        /// <summary>
        /// Тип записи журнала Windows
        /// </summary>
        public static WinEventLogEntryType ToWebData(this LocalWinEventLogEntryType entryType)
        {
            // Maps by name, so the local and web entry-type enums need not share numeric values.
            switch (entryType)
            {
                case LocalWinEventLogEntryType.Error:
                    return WinEventLogEntryType.Error;
                case LocalWinEventLogEntryType.Warning:
                    return WinEventLogEntryType.Warning;
                case LocalWinEventLogEntryType.Information:
                    return WinEventLogEntryType.Information;
                case LocalWinEventLogEntryType.FailureAudit:
                    return WinEventLogEntryType.FailureAudit;
                case LocalWinEventLogEntryType.SuccessAudit:
                    return WinEventLogEntryType.SuccessAudit;
            }

            // Any other entry type, including undefined values, becomes Unknown instead of
            // failing.
            return WinEventLogEntryType.Unknown;
        }
        
        /// <summary>
        /// Журнал создания бэкапа объекта
        /// </summary>
        public static BackupObjectResultInfo ToWebData(this Log.Trace.BackupObjectResultInfo resultInfo)
        {
            // A null BackupId is sent as 0; the object name comes from OriginalObjectName, and
            // FullObjectName is copied separately.
            return new BackupObjectResultInfo
            {
                BackupObjectResultId = resultInfo.BackupObjectResultId,
                BackupId = resultInfo.BackupId ?? 0,
                ObjectType = resultInfo.ObjectType,
                ObjectName = resultInfo.OriginalObjectName,
                FullObjectName = resultInfo.FullObjectName,
                BackupAt = resultInfo.BackupAt,
                IsSuccess = resultInfo.IsSuccess,
                Status = resultInfo.Status.ToWebData(),
                BackupObjectResultKey = resultInfo.BackupObjectResultKey
            };
        }
        
        /// <summary>
        /// Состояние бэкапа объекта
        /// </summary>
        public static BackupObjectStatus ToWebData(this Log.Trace.BackupObjectStatus status)
        {
            // Casts through byte, matching the local enum's underlying size, and keeps the numeric
            // value, so both enums must be numbered alike.
            return (BackupObjectStatus)(byte)status;
        }

        /// <summary>
        /// Запрос списка бэкапов
        /// </summary>
        public static BackupListRequest ToWebData(this Log.Backup.BackupListRequest value)
        {
            var result = new BackupListRequest();
            // A null status filter or time interval stays null, so the request carries no such
            // filter.
            result.BackupStatuses = value.BackupStatuses?.Select(x => x.ToWebData()).ToArray();
            result.Limit = value.Limit;
            // Uses the job-trace interval type; restore requests use ToWebRestoreData instead.
            result.StartTimeInterval = value.StartTimeInterval?.ToWebJobData();
            return result;
        }

        /// <summary>
        /// Запрос бэкапа
        /// </summary>
        public static BackupItemRequest TowebData(this Log.Backup.BackupItemRequest value)
        {
            // Only the BackupId is carried into the web request.
            return new BackupItemRequest
            {
                BackupId = value.BackupId
            };
        }
        /// <summary>
        /// Интервал дат для запросов выполнения задач
        /// </summary>
        public static DateTimeInterval ToWebJobData(this Log.Core.DateTimeInterval value)
        {
            // Same bounds as ToWebRestoreData, but it builds the JobTrace DateTimeInterval type,
            // which is a different class from the RestoreTrace one.
            return new DateTimeInterval()
            {
                MinValue = value.MinValue,
                MaxValue = value.MaxValue
            };
        }

        /// <summary>
        /// Интервал дат для запросов восстановлений
        /// </summary>
        public static Web.Client.RestoreTrace.DateTimeInterval ToWebRestoreData(this Log.Core.DateTimeInterval value)
        {
            // Builds the RestoreTrace interval type; the bounds are copied unchanged, and nothing
            // checks that MinValue is not after MaxValue.
            return new Web.Client.RestoreTrace.DateTimeInterval()
            {
                MinValue = value.MinValue,
                MaxValue = value.MaxValue
            };
        }

        /// <summary>
        /// Элемент истории бэкапов
        /// </summary>
        public static Log.Backup.BackupItemInfo ToLocalData(this Web.Client.JobTrace.BackupItemInfo value)
        {
            // A missing web BackupStatus stays null here instead of becoming a default status,
            // because the conversion uses the null-conditional operator.
            return new Log.Backup.BackupItemInfo()
            {
                BackupId = value.BackupId,
                BackupStatus = value.BackupStatus?.ToLocalData(),
                BackupType = value.BackupType,
                JobId = value.JobId,
                MessageId = value.MessageId,
                StartTime = value.StartTime,
                EndTime = value.EndTime
            };
        }

        /// <summary>
        /// Точка расписания при запуске задачи
        /// </summary>
        public static BackupSchedulePointInfo2 ToWebData(this Log.Trace.BackupSchedulePointInfo2 value)
        {
            // Unlike BackupSchedulePointInfo, this variant also carries the job's global id.
            return new BackupSchedulePointInfo2()
            {
                JobId = value.JobId.GlobalId,
                BackupType = value.BackupType,
                BackupTime = value.BackupTime
            };
        }

        /// <summary>
        /// Журнал
        /// </summary>
        private static Logger Log
        {
            // Asks NLog for the class logger on every access and does not cache it in a field.
            get { return LogManager.GetCurrentClassLogger(); }
        }
    }
}
