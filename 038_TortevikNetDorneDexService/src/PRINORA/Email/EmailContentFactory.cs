/*
 * Builds the EmailContent objects (recipients, subject, HTML body, email type and an optional
 * attachment) for four notifications: a SQL server state alert, a test email, the report of one
 * job run, and an alert that a job run has gone on too long. The SQL alert, the job report and the
 * too-long alert are rendered with RazorEngine templates taken from Resources. Each template is
 * compiled only when the engine has none cached under its name and model type, and is run straight
 * after. The test email instead fills a resource string with string.Format. The two job methods
 * first load the run's backup record through a RoutinesDatabaseHandler. The job report also loads
 * destination data to list every object per destination, and it zips the run's log when the log is
 * longer than the body shows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.IO.Compression;
using Net.Tortevik.DorneDex.Log.StateDbms;
using Net.Tortevik.DorneDex.Client.Resources.Data.Email;
using Net.Tortevik.DorneDex.Client.Resources.Properties;
using Net.Tortevik.DorneDex.Provider.Business;
using Net.Tortevik.DorneDex.Provider.Context;
using Net.Tortevik.DorneDex.Job.Core.Ext;
using NLog;
using Tortevik.Net.DorneDex.Service.Context;
using Tortevik.Net.DorneDex.Service.PRINORA.Email.Template;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Net.Tortevik.DorneDex.Context.Context.Data;
using Net.Tortevik.DorneDex.Job.Core.Base;
using RazorEngine;
using RazorEngine.Templating;
using PRINORA.Channel.Contract.DataContract.JobLog;
using Net.Tortevik.DorneDex.Web.Client.PRINORAAccount;
using Net.Tortevik.DorneDex.Tools;
using PRINORA.Channel.Contract.DataContract;
using Net.Tortevik.DorneDex.Client.Resources.Data;
using Net.Tortevik.DorneDex.Messages.Data.Destination;
using Net.Tortevik.DorneDex.Log.Trace;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using JobType = Net.Tortevik.DorneDex.Job.Business.Common.Job.JobType;
using ObjectType = PRINORA.Channel.Contract.DataContract.Enum.ObjectType;
using BackupObjectInfo = PRINORA.Channel.Contract.DataContract.BackupObjectInfo;

namespace Tortevik.Net.DorneDex.Service.PRINORA.Email
{
    /// <summary>
    /// Static and without instance state; the only thing calls share is RazorEngine's template
    /// cache, which the methods fill on first use.
    /// </summary>
    public static class EmailContentFactory
    {
        #region Methods

        /// <summary>
        /// Builds an alert about a change in a DBMS's availability from stateDbmsInfo. The model
        /// gets UnsubscribeString whether or not allowUnsubscribe is set; the flag itself only goes
        /// to AllowUnsubscribed for the template to act on.
        /// </summary>
        public static EmailContent CreateSqlDownAlertEmailContent(string[] to, StateDbmsInfo stateDbmsInfo, bool allowUnsubscribe)
        {
            // The Log property looks the logger up again on every access, so the method keeps one
            // in a local.
            Logger logger = Log;

            logger.Debug(@"{0}. Begin. To: ""{1}""; StateDbmsInfo: ""{2}""; AllowUnsubscribe: ""{3}"".", "CreateSqlDownAlertEmailContent", to, stateDbmsInfo, allowUnsubscribe);

            // Сразу загрузим, чтоб прогрузить всё что требует перегрузки
            IProductProvider productProvider = ProductInfo.ProductProvider;

            #region Step. Подготовка шаблона и модели

            // The display name of the server type is used twice, in the model and in the subject.
            string serverType = stateDbmsInfo.ServerType.GetName();

            // A local SQL Server gets the phrases "on" and "running", and any other server type
            // gets "connection on" and "connection", so the wording matches whether the server or
            // only a connection to it changed state.
            string relativeServerTypeString = (stateDbmsInfo.ServerType == Tortevik.SqlServerMeta.ServerType.LocalSqlServer ? "on" : "connection on");
            string relativeServerTypeString2 = (stateDbmsInfo.ServerType == Tortevik.SqlServerMeta.ServerType.LocalSqlServer ? "running" : "connection");

            // Only NotAvailable counts as offline; every other state gets the online label, which
            // is lower-cased in the model below.
            string statusLower = (stateDbmsInfo.StateActivityDbms == StateActivityDbms.NotAvailable ? LocalStrings.M_Offline : LocalStrings.M_Online);

            // Hours is the truncated span between the previous state change and the current state,
            // e.g. 10:00 to 12:59 gives 2. The span is taken from the raw values, while both dates
            // are converted to local time for display.
            SqlDownAlertModel model = new SqlDownAlertModel
                                          {
                                              ErrorDetail = stateDbmsInfo.ErrorDetail,
                                              DateTo = stateDbmsInfo.StateDate.ToLocalTime(),
                                              DateFrom = stateDbmsInfo.TimePreviosStateChange.ToLocalTime(),
                                              Hours = (int)(stateDbmsInfo.StateDate - stateDbmsInfo.TimePreviosStateChange).TotalHours,
                                              Offline = stateDbmsInfo.StateActivityDbms == StateActivityDbms.NotAvailable,
                                              SiteName = productProvider.ProductInfo.ServiceName,
                                              AppName = productProvider.ProductInfo.ProductName,
                                              AllowUnsubscribed = allowUnsubscribe,

                                              SqlServerName = stateDbmsInfo.ServerName,
                                              SqlServerTypeName = serverType,
                                              RelativeServerTypeString = relativeServerTypeString,
                                              RelativeServerTypeString2 = relativeServerTypeString2,
                                              StatusLower = statusLower.ToLower(),
                                              UnsubscribeString = GetUnsubscribeString()
                                          };

            // The agent name is the machine running this service; the subject uses it too.
            model.AgentName = Environment.MachineName;

            // For a local server, a name of "." (after trimming) is shown as "(default)". The
            // emptiness check comes first so that Trim is never called on null.
            if (stateDbmsInfo.ServerType == Tortevik.SqlServerMeta.ServerType.LocalSqlServer && !string.IsNullOrEmpty(model.SqlServerName))
            {
                if (".".Equals(model.SqlServerName.Trim()))
                    model.SqlServerName = @"(default)";

            }

            #endregion

            string templateName = "PrinoraEmailSqlDownAlert";
            Type modelType = typeof (SqlDownAlertModel);

            // Compile stores the template under this name and model type, and Run below looks it
            // up by the same pair. Because of that check, the resource is compiled only on the
            // first alert, and later calls reuse the cached template.
            if (!Engine.Razor.IsTemplateCached(templateName, modelType))
            {
                logger.Debug("{0}. Compiling email body...", "CreateSqlDownAlertEmailContent");

                Engine.Razor.Compile(Resources.SqlDownAlert, templateName, modelType);
            }

            logger.Debug("{0}. Running email body...", "CreateSqlDownAlertEmailContent");

            string body = Engine.Razor.Run(templateName, modelType, model);

            // The argument order must match the placeholders in M_SqlDownSubject: agent,
            // lower-case status, server type, relative phrase.
            EmailContent result = new EmailContent
                                      {
                                          Subject = string.Format(LocalStrings.M_SqlDownSubject, model.AgentName, model.StatusLower, serverType, relativeServerTypeString),
                                          To = to,
                                          Body = body,
                                          EmailType = EmailType.SqlDown
                                      };

            logger.Debug(@"{0}. Return: ""{1}"".", "CreateSqlDownAlertEmailContent", result);

            return result;
        }

        /// <summary>
        /// Builds a test message without Razor: Resources.TestEmail is formatted with the
        /// recipients, the machine name and an optional unsubscribe footer as arguments 0 to 2.
        /// </summary>
        public static EmailContent CreateTestEmailContent(string[] to, bool allowUnsubscribe)
        {
            Log.Debug(@"{0}. Begin. To: ""{1}""; AllowUnsubscribe: ""{2}"".", "CreateTestEmailContent", to, allowUnsubscribe);

            // When unsubscribing is allowed, an HTML footer is added whose link target is the
            // unsubscribe marker. Otherwise the footer is an empty string, so the template's third
            // placeholder renders nothing.
            string unsubscribeString = allowUnsubscribe ?
                       @"
                    <hr/>
                    <small style=""color:gray;"">
                        <p><a href=""" + GetUnsubscribeString() + @""">" + LocalStrings.M_UnsubscribeLabel + @"</a><br/></p>
                    </small>"
                : string.Empty;

            EmailContent result = new EmailContent
                                      {
                                          Subject = LocalStrings.M_MailTestSubject,
                                          To = to,
                                          Body = string.Format(Resources.TestEmail, to, Environment.MachineName, unsubscribeString),
                                          EmailType = EmailType.TestEmail
                                      };

            Log.Debug(@"{0}. Return: ""{1}"".", "CreateTestEmailContent", result);

            return result;
        }

        /// <summary>
        /// Returns the same fixed marker text on every call. All three template-based emails put it
        /// where the unsubscribe link goes, and the test email uses it as the footer's link target.
        /// </summary>
        private static string GetUnsubscribeString()
        {
            return @"#(PRINORA:UNSUBSCRIBE)";
        }

        /// <summary>
        /// The report of one run: its result, objects and destinations, the next scheduled run and
        /// its log (the first MaxLogRecordsInBody records in the body, the whole log as log.zip when
        /// it is longer). Null when the run is not found.
        /// </summary>
        public static EmailContent CreateJobReportEmailContent(long backupId, string[] to, ServiceContext serviceContext, BackupSchedulePointInfo backupSchedulePointInfo, bool isTortevikEmailClient, JobType jobType, string jobName)
        {
            Logger logger = Log;

            logger.Debug(@"{0}. Begin. BackupId: ""{1}""; JobName: ""{2}"".", "CreateJobReportEmailContent", backupId, jobName);

            JobBackupRecord backupInfo;
            // No job id is passed here, unlike in CreateJobRunsTooLongEmailContent, which passes
            // the job's id together with the backup id.
            using (RoutinesDatabaseHandler routineDbHandler = new RoutinesDatabaseHandler(serviceContext.Handler))
                backupInfo = routineDbHandler.LoadJobBackupRecord(null, backupId, true);

            // A missing backup record yields null rather than an email, so callers must handle
            // null.
            if (backupInfo == null)
            {
                logger.Debug(@"{0}. Return: ""{1}"". Backup record not found.", "CreateJobReportEmailContent", (EmailContent)null);
                return null;
            }

            // A record without log entries is treated as an empty log. Each entry is converted
            // once, and the full list is kept because the attachment needs all of it while the
            // body takes only the first part.
            List<JobLogRecord> logRecords = (backupInfo.BackupLogRecords ?? new JobBackupLogRecord[0])
                .Select(p => global::Tortevik.Net.DorneDex.Service.PRINORA.ext.Convectors.ToDesktopData(p, false))
                .ToList();

            var licenseState = serviceContext.ServiceStates.PrinoraLicenseStateManager.StateObject;
            // A dayCount of -1 means no trial countdown: there is no license state, no stop date,
            // or the stop date is already past. Otherwise whole days are truncated, e.g. 2.7 days
            // left gives 2 and 20 hours left gives 0.
            int dayCount = licenseState?.StopTrialDate != null && licenseState.StopTrialDate.Value >= DateTime.UtcNow
                ? (int)(licenseState.StopTrialDate.Value - DateTime.UtcNow).TotalDays
                : -1;

            // A null BackupStatus becomes status 0. With 250 log records, the body lists 100,
            // CountLostEmail is 150 and ExistAttachement is true; with exactly 100, CountLostEmail
            // is 0 and there is no attachment. Without a schedule point, the next run is null and
            // its type name is empty.
            JobReportModel jobReportModel = new JobReportModel
                                                {
                                                    Status = (BackupStatus)(backupInfo.BackupStatus ?? 0),
                                                    JobName = jobName,
                                                    StartTime = backupInfo.StartTime,
                                                    JobType = jobType,
                                                    BackupTypeName = Ext.EmailExt.GetTypeName(backupInfo.BackupType),
                                                    ArchiveSize = backupInfo.ArchiveSize,
                                                    BackupObjectInfos = GetBackupObjectsList(backupInfo, serviceContext),
                                                    NextScheduledBackup = backupSchedulePointInfo?.BackupTime,
                                                    NextScheuleTypeName = backupSchedulePointInfo != null ? Ext.EmailExt.GetTypeName(backupSchedulePointInfo.BackupType) : string.Empty,
                                                    JobLogRecords = logRecords.Take(MaxLogRecordsInBody).ToList(),
                                                    ComputerName = Environment.MachineName,
                                                    AllowUnsubscribed = isTortevikEmailClient,
                                                    IsSuccess = backupInfo.IsSuccess,
                                                    UnsubscribeString = isTortevikEmailClient ? GetUnsubscribeString() : string.Empty,
                                                    CountTrialDate = dayCount,
                                                    CountLostEmail = Math.Max(0, logRecords.Count - MaxLogRecordsInBody),
                                                    ExistAttachement = logRecords.Count > MaxLogRecordsInBody
                                                };

            string templateName = "PrinoraEmailJobReport";
            Type modelType = typeof (JobReportModel);

            // The job report template is cached and compiled in the same way as the SQL alert
            // template.
            if (!Engine.Razor.IsTemplateCached(templateName, modelType))
            {
                logger.Debug("{0}. Compiling email body...", "CreateJobReportEmailContent");

                Engine.Razor.Compile(Resources.JobReport, templateName, modelType);
            }

            logger.Debug("{0}. Running email body...", "CreateJobReportEmailContent");

            // The subject depends on dayCount, not on the model. The attachment array is null
            // unless the log is longer than the body limit, and only in that case is the zip
            // built.
            EmailContent result = new EmailContent
                                      {
                                          Subject = GetJobReportSubject(dayCount, jobReportModel),
                                          To = to,
                                          Body = Engine.Razor.Run(templateName, modelType, jobReportModel),
                                          EmailType = EmailType.JobReport,
                                          Attachements = jobReportModel.ExistAttachement ? new[] { GetAttachementFile(logRecords) } : null
                                      };

            logger.Debug(@"{0}. Return: ""{1}"".", "CreateJobReportEmailContent", result);

            return result;
        }

        /// <summary>How many log records the report's body lists; a longer log goes as log.zip.</summary>
        private const int MaxLogRecordsInBody = 100;

        /// <summary>
        /// Builds the alert for a run that has exceeded its time limit. jobRunTimeoutInfo.BackupId
        /// must have a value, since .Value throws InvalidOperationException on null before anything
        /// is loaded.
        /// </summary>
        public static EmailContent CreateJobRunsTooLongEmailContent(ServiceContext serviceContext, IEnumerable<string> to, SendJobRunsTooLongAlertRequest jobRunTimeoutInfo, IJobInfo jobInfo, bool isTortevikEmailClient)
        {
            Logger logger = Log;

            logger.Debug(@"{0}. Begin. ServiceContext: ""{1}""; JobId: ""{2}""; BackupId: ""{3}""; Timeout: ""{4}"".", "CreateJobRunsTooLongEmailContent", serviceContext, jobRunTimeoutInfo.JobId, jobRunTimeoutInfo.BackupId, jobRunTimeoutInfo.Timeout);

            #region Шаг 1. Загружаем инфу о бекапе
            JobBackupRecord backupInfo;
            // The record is looked up by the job's id together with the backup id from the
            // request.
            using (RoutinesDatabaseHandler routineDbHandler = new RoutinesDatabaseHandler(serviceContext.Handler))
                backupInfo = routineDbHandler.LoadJobBackupRecord(jobInfo.Id, jobRunTimeoutInfo.BackupId.Value, true);


            if (backupInfo == null)
            {
                logger.Debug(@"{0}. Backup record not found. BackupId: ""{1}"".", "CreateJobRunsTooLongEmailContent", jobRunTimeoutInfo.BackupId);

                logger.Debug(@"{0}. Return: ""{1}"".", "CreateJobRunsTooLongEmailContent", (EmailContent)null);

                return null;
            }


            #endregion

            // Timeout comes from the job's own alert settings; the request's Timeout field is only
            // written to the log above. An unsubscribe marker is included only for the
            // isTortevikEmailClient case.
            JobReportRunsTooLongModel jobReportModel = new JobReportRunsTooLongModel
                                                           {
                                                               JobName = jobInfo.Name,
                                                               StartTime = backupInfo.StartTime,
                                                               ComputerName = Environment.MachineName,
                                                               JobType = jobInfo.JobType,
                                                               Timeout = jobInfo.EmailInfo.JobRunsTooLongAlertSettings.Timeout,
                                                               AllowUnsubscribe = isTortevikEmailClient,
                                                               UnsubscribeString = isTortevikEmailClient ? GetUnsubscribeString() : string.Empty
                                                           };

            string templateName = "JobRunTimeoutNotification";
            Type modelType = typeof (JobReportRunsTooLongModel);

            if (!Engine.Razor.IsTemplateCached(templateName, modelType))
            {
                logger.Debug("{0}. Compiling email body...", "CreateJobRunsTooLongEmailContent");

                Engine.Razor.Compile(Resources.JobRunsTooLongNotification, templateName, modelType);
            }

            logger.Debug("{0}. Running email body...", "CreateJobRunsTooLongEmailContent");

            var body = Engine.Razor.Run(templateName, modelType, jobReportModel);

            // When to is already a string array it is used as is; any other sequence is copied
            // into a new array.
            EmailContent result = new EmailContent
                                      {
                                          Subject = string.Format(LocalStrings.M_JobRunTimeoutSubject2, jobInfo.JobType.GetName(), jobInfo.Name),
                                          To = to as string[] ?? to.ToArray(),
                                          Body = body,
                                          EmailType = EmailType.JobRunsTooLong
                                      };

            logger.Debug(@"{0}. Return: ""{1}"".", "CreateJobRunsTooLongEmailContent", result);

            return result;
        }

        #region Вспомогательное
        /// <summary>
        /// Writes each log record as one line, made of the timestamp in yyyy-MM-dd HH:mm:ss.fff
        /// form, a tab, the message type in upper case, a tab and the message text. The writer uses
        /// UTF-8 (Encoding.UTF8, which writes its preamble first).
        /// </summary>
        private static MemoryStream GetJobLogStream(IEnumerable<JobLogRecord> backuplogRecords)
        {
            MemoryStream memoryStream = new MemoryStream();
            try
            {
                // leaveOpen is true, so disposing the writer flushes its buffer into the stream
                // without closing it; the stream is returned still usable.
                using (StreamWriter sw = new StreamWriter(memoryStream, System.Text.Encoding.UTF8, 1024, true))
                {
                    foreach (JobLogRecord record in backuplogRecords)
                    {
                        sw.WriteLine(string.Format(@"{0:yyyy-MM-dd HH:mm:ss.fff}{1}{2}{3}{4}", record.TimeStamp, '\t', record.MessageType.ToString().ToUpper(), '\t', record.MessageText));
                    }
                }

                // The position is rewound only after the writer is disposed, because only then are
                // all bytes flushed, so a reader starts at the first byte.
                memoryStream.Position = 0;
            }
            catch
            {
                // Освобождение ресурсов при возникновении ошибок
                memoryStream.Dispose();
                // On failure, the stream is disposed before the exception goes on; on success, the
                // caller owns it.
                throw;
            }
            return memoryStream;
        }

        /// <summary>
        /// Packs the whole source stream into a new in-memory zip with a single entry named
        /// log.txt. Copying starts at offset 0 whatever the source's current position, and that
        /// position is restored afterwards.
        /// </summary>
        private static MemoryStream CompreessStream(MemoryStream sourceStream)
        {
            long oldPösition = sourceStream.Position;
            MemoryStream resultStream = new MemoryStream();

            try
            {
                sourceStream.Position = 0;
                // leaveOpen is true so that resultStream survives the archive. Disposing the
                // archive writes the zip's central directory, which is why the position is reset
                // only after this block.
                using (ZipArchive ziparchive = new ZipArchive(resultStream, ZipArchiveMode.Create, true))
                {
                    using (Stream stream = ziparchive.CreateEntry("log.txt", CompressionLevel.Optimal).Open())
                    {
                        sourceStream.CopyTo(stream);
                        stream.Flush();
                    }
                }

                resultStream.Position = 0;
            }
            catch
            {
                // Освобождение ресурсов при возникновении ошибок
                resultStream.Dispose();
            }
            finally
            {
                // Runs whether or not the copy succeeded, so the caller's stream keeps its
                // position.
                sourceStream.Position = oldPösition;
            }

            return resultStream;
        }

        /// <summary>
        /// Turns the log records into a log.txt file, zips it and returns the zip's bytes as an
        /// attachment named log.zip.
        /// </summary>
        private static EmailContent.Attachment GetAttachementFile(IEnumerable<JobLogRecord> backuplogRecords)
        {
            EmailContent.Attachment result;
            MemoryStream memoryStream = GetJobLogStream(backuplogRecords);
            try
            {
                MemoryStream zipMemoryStream = CompreessStream(memoryStream);
                // ToArray copies the stream's whole content regardless of its position, so the
                // rewind done inside CompreessStream does not affect the bytes taken here.
                result = new EmailContent.Attachment("log.zip", zipMemoryStream.ToArray());
            }
            catch
            {
                // Освобождение ресурсов при возникновении ошибок
                memoryStream.Dispose();
                throw;
            }
            return result;
        }

        /// <summary>
        /// Produces one entry per upload of a backed-up object and one entry for an object with no
        /// upload. For example, object A uploaded to two destinations and object B uploaded nowhere
        /// give three entries. B's entry has no destination, sizes or path.
        /// </summary>
        private static List<JobObjectBaseInfo> GetBackupObjectsList(JobBackupRecord backupInfo, ServiceContext serviceContext)
        {
            Logger logger = Log;

            logger.Debug(@"{0}. Begin. BackupInfo: ""{1}"".", "GetBackupObjectsList", backupInfo);

            List<JobObjectBaseInfo> result = new List<JobObjectBaseInfo>();

            logger.Debug(@"{0}. Loading destination infos...", "GetBackupObjectsList");

            DestinationShortDataInfo[] destinationInfos;

            // Each distinct destination is loaded once. ToArray forces the queries to run while
            // the handler is still open; a deferred query would run only after the using statement
            // had disposed it.
            using (ContextDatabaseHandler dbHandler = new ContextDatabaseHandler(serviceContext.Handler))
                destinationInfos = backupInfo.BackupObjectRecords
                                    .Select(p => p.DestinationLocalId)
                                    .Distinct()
                                    .Select(p => new DestinationId(p))
                                    .Select(p => dbHandler.Destinations.LoadDestinationShortDataInfo(p))
                                    .ToArray();

            logger.Debug(@"{0}. Destination items loaded. Count: ""{1}"".", "GetBackupObjectsList", destinationInfos.Length);

            foreach (JobBackupObjectResultRecord backupResult in backupInfo.BackupObjectResultRecords)
            {
                // Upload records are matched to a result by both object name and object type, so
                // two objects with the same name but different types stay apart.
                JobBackupObjectRecord[] uploadResults = backupInfo.BackupObjectRecords.Where(p => p.ObjectName == backupResult.ObjectName).Where(p => p.ObjectType == backupResult.ObjectType).ToArray();

                if (uploadResults.Any())
                {
                    foreach (JobBackupObjectRecord uploadResult in uploadResults)
                    {
                        // The destination is found among the records loaded above by its local id.
                        var destination = destinationInfos
                                                .Where(p => p.DestinationId.LocalId == uploadResult.DestinationLocalId)
                                                .FirstOrDefault();

                        // Object and destination types are cast through int between two enum
                        // types, so the conversion depends on their numeric values lining up.
                        // StringSize is the readable form of ArchiveSize, not of Size.
                        BackupObjectInfo backupObjectInfo = new BackupObjectInfo
                        {
                            BackupAt = uploadResult.BackupTime,
                            ObjectType = (ObjectType)((int)backupResult.ObjectType),
                            ObjectName = backupResult.ObjectName,
                            FullObjectName = backupResult.FullObjectName,
                            IsSuccess = uploadResult.IsSuccess,
                            ArchiveSize = uploadResult.ArchiveSize,
                            Size = uploadResult.Size,
                            StringSize = DataTools.GetDataSize(uploadResult.ArchiveSize),
                            DestinationPlacePoint =
                                new DestinationPlacePointInfo
                                {
                                    DestinationId = destination.DestinationId.LocalId,
                                    DestinationType = (global::PRINORA.Channel.Contract.DataContract.Enum.DestinationType) ((int) destination.DestinationType),
                                    Tag = destination.Tag,
                                    ConfigurationName = destination.DestinationName,
                                    Path = uploadResult.Folder,
                                }
                        };

                        result.Add(backupObjectInfo);
                    }
                }
                else
                {
                    BackupObjectInfo backupObjectInfo = new BackupObjectInfo
                    {
                        BackupAt = backupResult.BackupTime,
                        ObjectType = (ObjectType)((int)backupResult.ObjectType),
                        ObjectName = backupResult.ObjectName,
                        FullObjectName = backupResult.FullObjectName,
                        IsSuccess = backupResult.IsSuccess
                    };
                    result.Add(backupObjectInfo);
                }
            }

            logger.Debug(@"{0}. Return: ""{1}"".", "GetBackupObjectsList", result);

            return result;
        }

        private static string GetJobReportSubject(int dayCount, JobReportModel jobReport)
        {
            string subject;

            // The base subject is built from the success or failure label and the job name,
            // formatted into M_JobExecLogSubject.
            string result = jobReport.IsSuccess ? LocalStrings.M_SuccessResult : LocalStrings.M_FailedResult;
            string tempSubject = string.Format(LocalStrings.M_JobExecLogSubject, result, jobReport.JobName);

            // A non-negative dayCount wraps the base subject in the trial-expiry template. 0 uses
            // the "today" label and, e.g., 5 uses M_Days formatted with 5; -1 leaves the base
            // subject as it is.
            if (dayCount >= 0)
            {
                string relativeDay = (dayCount == 0 ? LocalStrings.M_InToday : string.Format(LocalStrings.M_Days, dayCount));

                subject = string.Format(LocalStrings.M_JobExecLogSubjectTrialExpireTmplate, relativeDay, tempSubject);
            }
            else
            {
                subject = tempSubject;
            }

            return subject;
        }
        #endregion
        #endregion

        #region Properties

        /// <summary>
        /// Calls LogManager.GetCurrentClassLogger on every read, so methods that log several times
        /// read it once into a local.
        /// </summary>
        private static Logger Log
        {
            get { return LogManager.GetCurrentClassLogger(); }
        }
        #endregion
    }
}
