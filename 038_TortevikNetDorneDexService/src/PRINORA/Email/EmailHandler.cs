/*
 * Sends the service's email notifications: a test message built from given settings, a report
 * after a job run, and an alert when a job runs too long. Both job paths follow one flow: load the
 * job from the database, read its email settings, default missing advanced settings to the
 * DorneDex type, check the license with CheckLicenseAllowed, create a client through
 * EmailClientFactory, build content with EmailContentFactory, and map each per-address outcome to
 * a SendEmailResultInfo. An exception from the send is turned into a retryable result for each
 * requested address. Failures while loading the job, creating the client or building content are
 * logged, written to the Windows event log and rethrown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.PRINORA.Defs;
using Net.Tortevik.PRINORA.Defs.Lic;
using Net.Tortevik.DorneDex.Tools.Parser;
using Net.Tortevik.DorneDex.Client.Resources.Data;
using Net.Tortevik.DorneDex.Context.Context.Data;
using Net.Tortevik.DorneDex.Job.Business.Base;
using Net.Tortevik.DorneDex.Job.Business.Common.Email;
using Net.Tortevik.DorneDex.Job.Business.Common.Job;
using Net.Tortevik.DorneDex.Job.Core.Base;
using Tortevik.NET.DorneDex.Job.Sql.Impl;
using Net.Tortevik.DorneDex.Log.Prinora;
using Net.Tortevik.DorneDex.Log.Trace;
using Net.Tortevik.DorneDex.Messages.Data.Job;
using static Net.Tortevik.DorneDex.Provider.Context.ProductInfo;
using Net.Tortevik.DorneDex.Tools;
using NLog;

using Tortevik.SqlServerMeta;
using Tortevik.Net.DorneDex.Service.Context;
using Tortevik.Net.DorneDex.Service.State.States;
using DorneDex.Destination.Provider.Data;
using Net.Tortevik.DorneDex.Job.Cli.Business.Ext;
using EmailInfo = Net.Tortevik.DorneDex.Job.Business.Common.Email.EmailInfo;
using Def = Net.Tortevik.PRINORA.Defs.Def;

namespace Tortevik.Net.DorneDex.Service.PRINORA.Email
{
    public static class EmailHandler
    {
        /// <summary>
        /// Expression-bodied, so each access asks NLog for the logger again; each method reads it
        /// once into a local.
        /// </summary>
        private static Logger Log => LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Returns normally only when every recipient succeeded; otherwise the error reaches the
        /// caller. A supplied accessToken makes a GmailOAuth client skip the stored token.
        /// </summary>
        public static void SendTestEmail(ServiceContext context, EmailAdvancedSettings emailAdvancedSettings, string addressesTo,
                                         JobId jobId = null, string accessToken = null)
        {
            var log = Log;
            
            log.Debug("{0}. Begin. AddressTo: \"{1}\".", nameof(SendTestEmail), addressesTo);

            try
            {
                // The send error is held here and rethrown only after the using block, so the
                // client is disposed before the exception leaves the method.
                Exception exception = null;
                using (var emailClient = EmailClientFactory.CreateEmailClient(emailAdvancedSettings, context, jobId, accessToken))
                {
                    try
                    {
                        log.Debug("{0}. Send test email. To: \"{1}\".", nameof(SendTestEmail), addressesTo);
                        // The flag is true only for EmailType.DorneDex. The job paths below
                        // compute the same kind of flag by testing the client's type instead.
                        var emailContent = EmailContentFactory.CreateTestEmailContent(ParserHelper.ParseEmailAddresses(addressesTo), 
                            emailAdvancedSettings.EmailType == EmailType.DorneDex);

                        // ToArray forces the whole send inside this try. Only non-success results
                        // are kept, so an empty array means every address succeeded.
                        var results = emailClient.Send(emailContent).Where(emailResult => emailResult.EmailResultType != EmailResultType.Success).ToArray();

                        if (results.Any())
                        {
                            // Failures are joined as address and message pairs separated by ';',
                            // for example "addr1: timeout;addr2: refused".
                            throw new InvalidOperationException(string.Join(";", results.Select(emailResult => $"{emailResult.Address}: {emailResult.ErrorMessage}")));
                        }
                    }
                    catch (Exception ex)
                    {
                        log.Error(ex, "{0}. Failed to send email to \"{1}\".", nameof(SendTestEmail), addressesTo);
                        exception = ex;
                    }
                }
                
                if (exception != null)
                {
                    throw exception;
                }
            }
            catch (Exception exception)
            {
                // Send errors end up logged twice, once with the recipients in the inner catch and
                // once here, before being rethrown.
                log.Error(exception, nameof(SendTestEmail));
                throw;
            }

            log.Debug("{0}. Return.", nameof(SendTestEmail));
        }

        /// <summary>
        /// Returns one result per address covered by a send attempt or a failed license check. The
        /// array is empty when email is disabled for the job, the settings are not an EmailInfo, or
        /// no content could be built.
        /// </summary>
        public static SendEmailResultInfo[] SendReportEmail(ServiceContext context, JobId jobId, long backupId, BackupSchedulePointInfo backupSchedulePointInfo, string[] emails)
        {
            var log = Log;

            log.Debug("{0}. Begin. Emails.Length: \"{1}\".", nameof(SendReportEmail), emails.Length);

            var result = new List<SendEmailResultInfo>();
            // Initialized before the load so the event log message in the catch can name the job;
            // it stays empty if loading fails first.
            var jobName = string.Empty;

            try
            {
                JobDataInfo jobDataInfo;

                using (var handler = new ContextDatabaseHandler(context.Handler))
                {
                    jobDataInfo = handler.Jobs.LoadJobDataInfo(jobId, false);
                    jobName = jobDataInfo.JobName;
                }

                JobInfoBase jobInfo;

                using (var serializer = new XDataSerializer(true))
                {
                    // The job's settings are stored serialized in JobDataInfo.JobInfo and must be
                    // deserialized to reach EmailInfo.
                    jobInfo = serializer.Load<JobInfoBase>(jobDataInfo.JobInfo);
                }

                // as yields null for any other EmailInfo type, and that case is treated the same
                // as disabled email.
                var emailInfo = jobInfo.EmailInfo as EmailInfo;
                if (emailInfo != null && emailInfo.Enabled)
                {
                    //Old Cron-adapters could have absent parameter, silence it
                    if (emailInfo.EmailAdvancedSetting == null)
                    {
                        log.Debug("{0}. Email advanced settings is null.", nameof(SendReportEmail));
                        // The default is set only on the deserialized settings in memory, so the
                        // license check and the factory have a type to work with.
                        emailInfo.EmailAdvancedSetting = new EmailAdvancedSettings() {EmailType = EmailType.DorneDex};
                    }

                    if (CheckLicenseAllowed(context, emailInfo.EmailAdvancedSetting.EmailType))
                    {
                        log.Debug("{0}. Email notification is allowed for this license.", nameof(SendReportEmail));
                        // jobId is passed so a GmailOAuth client can load its token from the job's
                        // store; no accessToken is given on this path.
                        using (var emailClient = EmailClientFactory.CreateEmailClient(emailInfo.EmailAdvancedSetting, context, jobId))
                        {
                            log.Debug("{0}. Email client has created. EmailClient: \"{1}\".", nameof(SendReportEmail), emailClient);

                            // The DorneDex flag comes from the client actually created rather than
                            // from the setting.
                            var emailContent = EmailContentFactory.CreateJobReportEmailContent(backupId, emails, context, backupSchedulePointInfo, emailClient is DorneDexEmailClient, (JobType)jobDataInfo.JobType, jobName);
                            if (emailContent == null)
                            {
                                log.Warn("{0}. Email content is empty. Do not send an email.", nameof(SendReportEmail));
                            }
                            else
                            {
                                try
                                {
                                    log.Debug("{0}. Send email.", nameof(SendReportEmail));

                                    // AddRange enumerates Send's results inside this try, so an
                                    // error raised during iteration is also caught below. Success
                                    // maps to IsSuccess, FailedRetry maps to IsRetry, and any
                                    // other result type sets neither.
                                    result.AddRange(emailClient.Send(emailContent).Select(emailResult =>
                                        new SendEmailResultInfo
                                        {
                                            ErrorMessage = emailResult.ErrorMessage,
                                            EmailTo = emailResult.Address,
                                            IsForbidden = false,
                                            IsSuccess = emailResult.EmailResultType == EmailResultType.Success,
                                            IsRetry = emailResult.EmailResultType == EmailResultType.FailedRetry,
                                            IsSupported = true
                                        }));
                                }
                                catch (Exception exception)
                                {
                                    log.Error(exception, "{0}. Failed to send email to \"{1}\".", nameof(SendReportEmail), emails);

                                    // A send that throws gives one retryable result per requested
                                    // address, each carrying the exception message.
                                    result.AddRange(emails.Select(s => new SendEmailResultInfo
                                    {
                                        ErrorMessage = exception.Message,
                                        IsForbidden = false,
                                        IsSuccess = false,
                                        IsRetry = true,
                                        IsSupported = true,
                                        EmailTo = s
                                    }));
                                }
                            }
                        }
                    }
                    else
                    {
                        log.Debug("{0}. Email notification is not allowed for this license.", nameof(SendReportEmail));

                        // Without a license, each address gets a failed, retryable result with an
                        // empty message and IsForbidden false.
                        result.AddRange(emails.Select(s =>
                            new SendEmailResultInfo
                            {
                                ErrorMessage = string.Empty,
                                IsForbidden = false,
                                IsSuccess = false,
                                IsRetry = true,
                                IsSupported = true,
                                EmailTo = s
                            }));
                    }
                }
                else
                {
                    log.Debug("{0}. Email advanced settings are no set.", nameof(SendReportEmail));
                }
            }
            catch (Exception exception)
            {
                log.Error(exception, nameof(SendReportEmail));
                // Besides the NLog entry, the failure goes to the Windows event log as an Error
                // entry under the product's event source, and is then rethrown.
                EventLog.WriteEntry(ProductProvider.EnvironmentInfo.EventLogSource,
                                    string.Format(Strings.Job_FailedSendEmailMessage, jobName) + Environment.NewLine + 
                                    exception.GetFullMessage(), EventLogEntryType.Error, 1052);
                throw;
            }

            log.Debug("{0}. Return.", nameof(SendReportEmail));

            return result.ToArray();
        }

        /// <summary>
        /// Follows the same flow as SendReportEmail, but for a job that has exceeded its run time.
        /// emails may be enumerated by the content factory and again in the failure or license
        /// branch.
        /// </summary>
        public static SendEmailResultInfo[] SendJobRunsTooLongEmail(ServiceContext context, SendJobRunsTooLongAlertRequest jobRunTimeoutInfo, IEnumerable<string> emails)
        {
            var log = Log;

            log.Debug("{0}. Begin. JobId: \"{1}\"; BackupId: \"{2}\".", nameof(SendJobRunsTooLongEmail), jobRunTimeoutInfo.JobId, jobRunTimeoutInfo.BackupId);

            var result = new List<SendEmailResultInfo>();
            // The request carries the raw id, which is wrapped as a JobId here for the database
            // and the factory.
            var jobId = new JobId(jobRunTimeoutInfo.JobId);
            var jobName = string.Empty;

            try
            {
                JobDataInfo jobDataInfo;

                using (var handler = new ContextDatabaseHandler(context.Handler))
                {
                    jobDataInfo = handler.Jobs.LoadJobDataInfo(jobId, false);
                    // A missing job throws a localized not-found message. It goes through the
                    // outer catch, so it also reaches the event log before being rethrown.
                    if (jobDataInfo == null)
                    {
                        throw new InvalidOperationException(string.Format(Strings.Cli_JobNotFoundError1, jobId));
                    }
                }

                // The stored data is converted to job settings with no server type and a null
                // serializer.
                var jobInfo = jobDataInfo.ToJobInfo(default(ServerType?), (XDataSerializer)null, true);
                
                var emailInfo = jobInfo.EmailInfo as EmailInfo;
                if (emailInfo != null && emailInfo.Enabled)
                {
                    //Old Cron-adapters could have absent parameter, silence it
                    if (emailInfo.EmailAdvancedSetting == null)
                    {
                        log.Debug("{0}. Email advanced settings is null.", nameof(SendJobRunsTooLongEmail));
                        emailInfo.EmailAdvancedSetting = new EmailAdvancedSettings() { EmailType = EmailType.DorneDex };
                    }

                    if (CheckLicenseAllowed(context, emailInfo.EmailAdvancedSetting.EmailType))
                    {
                        log.Debug("{0}. Email notification is allowed with the current license.", nameof(SendJobRunsTooLongEmail));
                        using (var emailClient = EmailClientFactory.CreateEmailClient(emailInfo.EmailAdvancedSetting, context, jobId))
                        {
                            log.Debug("{0}. Email client has created. EmailClient: \"{1}\".", nameof(SendJobRunsTooLongEmail), emailClient);

                            var emailContent = EmailContentFactory.CreateJobRunsTooLongEmailContent(context, emails, jobRunTimeoutInfo, jobInfo, emailClient is DorneDexEmailClient);

                            if (emailContent == null)
                            {
                                log.Warn("{0}. Email content is empty. Do not send an email.", nameof(SendJobRunsTooLongEmail));
                            }
                            else
                            {
                                log.Debug("{0}. Send email.", nameof(SendJobRunsTooLongEmail));

                                try
                                {
                                    result.AddRange(emailClient.Send(emailContent).Select(emailResult =>
                                        new SendEmailResultInfo
                                        {
                                            ErrorMessage = emailResult.ErrorMessage,
                                            EmailTo = emailResult.Address,
                                            IsForbidden = false,
                                            IsSuccess = emailResult.EmailResultType == EmailResultType.Success,
                                            IsRetry = emailResult.EmailResultType == EmailResultType.FailedRetry,
                                            IsSupported = true
                                        }));
                                }
                                catch (Exception exception)
                                {
                                    log.Error(exception, "{0}. Failed to send email to \"{1}\".", nameof(SendJobRunsTooLongEmail), emails);

                                    result.AddRange(emails.Select(s => new SendEmailResultInfo
                                    {
                                        ErrorMessage = exception.Message,
                                        IsForbidden = false,
                                        IsSuccess = false,
                                        IsRetry = true,
                                        IsSupported = true,
                                        EmailTo = s
                                    }));
                                }
                            }
                        }
                    }
                    else
                    {
                        log.Debug("{0}. Email notification is not allowed with the current license.", nameof(SendJobRunsTooLongEmail));
                        // On this path, addresses refused by the license are marked IsForbidden,
                        // as well as failed and retryable.
                        result.AddRange(emails.Select(s =>
                            new SendEmailResultInfo
                            {
                                ErrorMessage = string.Empty,
                                IsForbidden = true,
                                IsSuccess = false,
                                IsRetry = true,
                                IsSupported = true,
                                EmailTo = s
                            }));
                    }
                }
                else
                {
                    log.Debug("{0}. Email settings are no set. JobId: \"{1}\".", nameof(SendJobRunsTooLongEmail), jobId);
                }
            }
            catch (Exception exception)
            {
                log.Error(exception, nameof(SendJobRunsTooLongEmail));
                EventLog.WriteEntry(ProductProvider.EnvironmentInfo.EventLogSource,
                                    string.Format(Strings.Job_FailedSendEmailMessage, jobName) + Environment.NewLine + 
                                    exception.GetFullMessage(), EventLogEntryType.Error, 1052);
                throw;
            }

            log.Debug("{0}. Return.", nameof(SendJobRunsTooLongEmail));

            return result.ToArray();
        }

        /// <summary>
        /// Only EmailType.DorneDex is ever checked against the license, and only when the stage
        /// shortcut does not apply; every other type is allowed.
        /// </summary>
        public static bool CheckLicenseAllowed(ServiceContext serviceContext, EmailType emailType)
        {
            var log = Log;

            log.Debug("{0}. Begin. EmailType: \"{1}\".", nameof(CheckLicenseAllowed), emailType);

            bool isAllowed;

            // Either condition alone allows sending: the stage reported by Def.AboutApp equals
            // RELEASE_NET_PHP, or the type is anything other than DorneDex.
            if (Def.AboutApp.GetAppStage(Def.ApplicationType.SqlBackupAndFtp) == Def.Stage.RELEASE_NET_PHP ||
                emailType != EmailType.DorneDex)
            {
                isAllowed = true;
            }
            else
            {
                ApplicationFeatures features = new ApplicationFeatures();

                PrinoraLicenseState serviceLicense = serviceContext.ServiceStates.PrinoraLicenseStateManager.StateObject;
                // Enum values are compared as ints, so the license type must be at least the
                // feature's minimum license type.
                isAllowed = ((int) features.EmailNotification.MinLicenseType) <= ((int) serviceLicense.LicenseType);
                if (isAllowed)
                {
                    // A null stop date becomes DateTime.MaxValue, so the license never expires.
                    // Otherwise sending stays allowed until seven days after the stop date: a stop
                    // 5 days ago gives -5 > -7 and passes, while 8 days ago gives -8 and fails.
                    isAllowed = ((serviceLicense.StopSubscriptionsDate ?? DateTime.MaxValue) - DateTime.UtcNow).TotalDays > (-7);
                }
                else
                {
                    // A license below the minimum still passes while fewer than Delta days have
                    // elapsed since the trial stopped. For example, a trial that stopped 3 days
                    // ago with a Delta of 14 gives 3 < 14. A null StopTrialDate makes the elapsed
                    // time about zero, so it passes whenever Delta is positive.
                    if ((DateTime.UtcNow - (serviceContext.ServiceStates.PrinoraLicenseStateManager.StateObject.StopTrialDate ?? DateTime.UtcNow)).TotalDays < features.EmailNotification.Delta)
                    {
                        log.Debug("{0}. Allow for delta time", nameof(CheckLicenseAllowed));
                        isAllowed = true;
                    }
                }
            }

            log.Debug("{0}. Return: \"{1}\".", nameof(CheckLicenseAllowed), isAllowed);

            return isAllowed;
        }
    }
}
