using System;
using System.Collections.Generic;
using System.Linq;
using Net.Tortevik.DorneDex.Destination.Core;
using Net.Tortevik.DorneDex.Job.Business.Common.Archive;
using Net.Tortevik.DorneDex.Job.Business.Common.Email;
using Net.Tortevik.DorneDex.Job.Business.Common.Job;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Net.Tortevik.DorneDex.Job.Core.Scripting;
using Net.Tortevik.DorneDex.Log.ClientContent;
using Net.Tortevik.DorneDex.Log.Notification;
using Net.Tortevik.DorneDex.Log.Trace;
using PRINORA.Channel.Contract.DataContract;
using PRINORA.Channel.Contract.DataContract.JobInfo.Email;
using PRINORA.Channel.Contract.DataContract.Notification;
using BackupInfo = PRINORA.Channel.Contract.DataContract.ScheduleInfo.BackupInfo;
using BackupType = PRINORA.Channel.Contract.DataContract.BackupType;
using CompressionInfo = PRINORA.Channel.Contract.DataContract.JobInfo.Compression.CompressionInfo;
using CompressionLevel = PRINORA.Channel.Contract.DataContract.JobInfo.Compression.CompressionLevel;
using CompressionMethod = PRINORA.Channel.Contract.DataContract.JobInfo.Compression.CompressionMethod;
using CompressionPriority = PRINORA.Channel.Contract.DataContract.JobInfo.Compression.CompressionPriority;
using EmailInfo = PRINORA.Channel.Contract.DataContract.JobInfo.Email.EmailInfo;
using EncryptionMethod = PRINORA.Channel.Contract.DataContract.JobInfo.Compression.EncryptionMethod;
using GfsKeepInfo = PRINORA.Channel.Contract.DataContract.Destination.GfsKeepInfo;
using KeepInfo = PRINORA.Channel.Contract.DataContract.Destination.KeepInfo;

namespace Tortevik.Net.DorneDex.Service.PRINORA.ext
{
    public static partial class Convectors
    {
        /// <summary>
        /// Sets NextStart on the desktop copy of a schedule, using the first schedule point whose
        /// backup type matches. A disabled backup is left untouched, so it keeps whatever NextStart
        /// it already had.
        /// </summary>
        private static void SetTimeNextExecution(BackupInfo backup, BackupSchedulePointInfo[] list, global::PRINORA.Channel.Contract.DataContract.Enum.BackupType backupType)
        {
            if (backup.Enabled)
            {
                // A null list or no matching point gives a null NextStart. Matching compares after
                // converting each point's type to the desktop enum. The time is converted to local
                // time before it reaches the client.
                backup.NextStart = list?.FirstOrDefault(info => info.BackupType.ToDesktopData() == backupType)?.BackupTime.ToLocalTime();
            }            
        }

        public static TestResult ToDesktopData(this JobCredentialsTestResult desktopData)
        {
            return new TestResult
            {
                ErrorMessage = desktopData.ErrorMessage,
                IsSuccess = desktopData.IsSuccess
            };
        }

        /// <summary>
        /// Maps Xceed levels onto desktop levels one step apart in name: None→Fast, Lowest→Normal,
        /// Normal→Normal1, Highest→Maximum. Changing this table changes what the client shows for
        /// every stored job.
        /// </summary>
        public static CompressionLevel ToDesktopData(this Xceed.Compression.CompressionLevel compressionLevel)
        {
            switch (compressionLevel)
            {
                case Xceed.Compression.CompressionLevel.None:
                    return CompressionLevel.Fast;
                case Xceed.Compression.CompressionLevel.Lowest:
                    return CompressionLevel.Normal;
                case Xceed.Compression.CompressionLevel.Normal:
                    return CompressionLevel.Normal1;
                case Xceed.Compression.CompressionLevel.Highest:
                    return CompressionLevel.Maximum;
            }

            // Any Xceed level not listed above throws, so a job stored with such a level cannot be
            // converted for the client.
            throw new InvalidOperationException($"The compression level {compressionLevel} is not supported.");
        }

        /// <summary>
        /// The desktop method depends on both the archive method and the engine. The engine matters
        /// only for XceedZip and is ignored for a command-line program.
        /// </summary>
        public static CompressionMethod ToDesktopData(this ArchiveMethod archiveMethod, ArchiveEngine engine)
        {
            switch (archiveMethod)
            {
                case ArchiveMethod.XceedZip:
                    switch (engine)
                    {
                        case ArchiveEngine.Tortevik:
                            return CompressionMethod.Tortevik;
                        case ArchiveEngine.StandardZip:
                            return CompressionMethod.StandardZip;
                        default:
                            // An unknown engine under XceedZip throws, as does an unknown archive
                            // method below.
                            throw new InvalidOperationException("Invalid engine archive engine.");
                    }
                case ArchiveMethod.CommandLineProgram:
                    return CompressionMethod.Program;
                default:
                    throw new InvalidOperationException("Invalid archiveMethod archive metho.");
            }
        }

        public static CompressionPriority ToDesktopData(this global::Net.Tortevik.DorneDex.Job.Business.Common.Archive.CompressionPriority compressionPriority)
        {
            switch (compressionPriority)
            {
                case global::Net.Tortevik.DorneDex.Job.Business.Common.Archive.CompressionPriority.High:
                    return CompressionPriority.High;
                case global::Net.Tortevik.DorneDex.Job.Business.Common.Archive.CompressionPriority.BelowNormal:
                    return CompressionPriority.BelowNormal;
                case global::Net.Tortevik.DorneDex.Job.Business.Common.Archive.CompressionPriority.Idle:
                    return CompressionPriority.Idle;
                case global::Net.Tortevik.DorneDex.Job.Business.Common.Archive.CompressionPriority.RealTime:
                    return CompressionPriority.RealTime;
                case global::Net.Tortevik.DorneDex.Job.Business.Common.Archive.CompressionPriority.Normal:
                    return CompressionPriority.Normal;
                default:
                    throw new InvalidOperationException("Invalid compressionPriority.");
            }
        }

        /// <summary>
        /// Unlike the other enum conversions here, an unknown encryption method does not throw. It
        /// falls back to StandardZip, the same result as Compatible.
        /// </summary>
        public static EncryptionMethod ToDesktopData(this Xceed.Zip.EncryptionMethod encryptionMethod)
        {
            switch (encryptionMethod)
            {
                case Xceed.Zip.EncryptionMethod.Compatible:
                    return EncryptionMethod.StandardZip;
                case Xceed.Zip.EncryptionMethod.WinZipAes:
                    return EncryptionMethod.Aes;
                default:
                    return EncryptionMethod.StandardZip;
            }
        }

        /// <summary>
        /// Each enum field goes through the converters above, so an unsupported compression level,
        /// method, engine or priority makes the whole conversion throw.
        /// </summary>
        public static CompressionInfo ToDesktopData(this ICompressionInfo compressionInfo)
        {
            return new CompressionInfo
            {
                Password = compressionInfo.Password,
                CompressionLevel = compressionInfo.CompressionLevel.ToDesktopData(),
                CompressionMethod = compressionInfo.Method.ToDesktopData(compressionInfo.Engine),
                CompressionPriority = compressionInfo.Priority.ToDesktopData(),
                EncryptionMethod = compressionInfo.EncryptionMethod.ToDesktopData(),
                IsEncryptionEnabled = compressionInfo.IsEncryptionEnabled,
                CommandLine = compressionInfo.CommandLineOptions,
                Enabled = compressionInfo.IsCompressionEnabled,
                MaxFileSize = compressionInfo.MaxFileSize
            };
        }

        public static global::PRINORA.Channel.Contract.DataContract.JobInfo.DatabaseBackup.DataBackupInfo ToDesktopData(
            this IDatabaseBackupInfo databaseBackupInfo)
        {
            // This asks the database connection for the system database list, so building the
            // desktop data needs a working connection.
            var connection = databaseBackupInfo.ConnectionInfo;
            var systemDbs = connection.DatabaseOperations.GetSystemDatabases();

            return new global::PRINORA.Channel.Contract.DataContract.JobInfo.DatabaseBackup.DataBackupInfo
            {
                DataBases = databaseBackupInfo.Databases.Select(s => new global::PRINORA.Channel.Contract.DataContract.JobInfo.DatabaseBackup.DbInfo
                {
                    // A database is flagged as system by a case-insensitive match against that
                    // list, using the current culture.
                    IsSystem = systemDbs.Any(s1 => string.Equals(s1, s, StringComparison.CurrentCultureIgnoreCase)),
                    Name = s
                })
                    .ToArray(),
                AllNonSystemDatabases = databaseBackupInfo.AllNonSystemDatabases,
                ExcludeDatabases = databaseBackupInfo.ExcludeDatabases.Aggregate(string.Empty, (current, x) => current + (string.IsNullOrEmpty(current) ? x : "," + x))
            };
        }

        /// <summary>
        /// Copies all fields, including EmailType, from the desktop settings into the service
        /// model.
        /// </summary>
        public static EmailAdvancedSettings ToServiceData(this EmailAdvancedSettingsInfo emailAdvancedSettings)
        {
            return new EmailAdvancedSettings
            {
                EmailType = emailAdvancedSettings.EmailType,
                Password = emailAdvancedSettings.Password,
                FromEmail = emailAdvancedSettings.FromEmail,
                UserName = emailAdvancedSettings.UserName,
                PortMailServer = emailAdvancedSettings.PortMailServer,
                EnableSsl = emailAdvancedSettings.EnableSsl,
                SmtpMailServer = emailAdvancedSettings.SmtpMailServer,
                IsActiveAuth = emailAdvancedSettings.IsActiveAuth
            };
        }

        /// <summary>
        /// EmailType is not copied in this direction, so it keeps the default of
        /// EmailAdvancedSettingsInfo.
        /// </summary>
        public static EmailAdvancedSettingsInfo ToDesktopData(this EmailAdvancedSettings emailAdvancedSettings)
        {
            return new EmailAdvancedSettingsInfo
            {
                Password = emailAdvancedSettings.Password,
                FromEmail = emailAdvancedSettings.FromEmail,
                UserName = emailAdvancedSettings.UserName,
                PortMailServer = emailAdvancedSettings.PortMailServer,
                EnableSsl = emailAdvancedSettings.EnableSsl,
                SmtpMailServer = emailAdvancedSettings.SmtpMailServer,
                IsActiveAuth = emailAdvancedSettings.IsActiveAuth
            };
        }

        /// <summary>
        /// Expects the concrete service EmailInfo behind the interface. Its SuccessMail and
        /// FailureMail are read without null checks, so both must be set.
        /// </summary>
        public static EmailInfo ToDesktopData(this IEmailInfo emailInfo)
        {
            var specificEmailInfo = emailInfo as global::Net.Tortevik.DorneDex.Job.Business.Common.Email.EmailInfo;
            // With no advanced settings, the client still gets a non-null
            // EmailAdvancedSettingsInfo, holding only a null password.
            var emailInfoDesktopData = new EmailInfo
            {
                Enabled = specificEmailInfo.Enabled,
                Success = specificEmailInfo.SuccessMail.AddressTo,
                Failure = specificEmailInfo.FailureMail.AddressTo,
                EmailAdvancedSettingsInfo = new EmailAdvancedSettingsInfo
                {
                    Password = specificEmailInfo.EmailAdvancedSetting?.Password
                },
                JobRunsTooLongAlert = specificEmailInfo.JobRunsTooLongAlertSettings?.ToDesktopData()
            };

            // When advanced settings exist, the placeholder above is replaced by a full copy that
            // includes EmailType.
            if (specificEmailInfo.EmailAdvancedSetting != null)
            {
                emailInfoDesktopData.EmailAdvancedSettingsInfo = new EmailAdvancedSettingsInfo
                {
                    Password = specificEmailInfo.EmailAdvancedSetting.Password,
                    UserName = specificEmailInfo.EmailAdvancedSetting.UserName,
                    EnableSsl = specificEmailInfo.EmailAdvancedSetting.EnableSsl,
                    FromEmail = specificEmailInfo.EmailAdvancedSetting.FromEmail,
                    EmailType = specificEmailInfo.EmailAdvancedSetting.EmailType,
                    IsActiveAuth = specificEmailInfo.EmailAdvancedSetting.IsActiveAuth,
                    PortMailServer = specificEmailInfo.EmailAdvancedSetting.PortMailServer,
                    SmtpMailServer = specificEmailInfo.EmailAdvancedSetting.SmtpMailServer
                };
            }

            // A null list leaves SuccessBackupTypes at its default, while an empty list gives an
            // empty array.
            if (emailInfo.SuccessBackupTypes != null)
            {
                // Distinct is needed because several SQL backup types collapse to one desktop
                // type. For example, [FullBackup, FullCopyOnlyBackup, DifferentialBackup] gives
                // [Full, Diff].
                emailInfoDesktopData.SuccessBackupTypes = emailInfo.SuccessBackupTypes
                    .Cast<DbSqlBackupType>()
                    .ToDesktopData()
                    .Distinct()
                    .ToArray();
            }

            return emailInfoDesktopData;
        }

        public static JobRunsTooLongAlertInfo ToDesktopData(this IJobRunsTooLongAlertSettings value)
        {
            return new JobRunsTooLongAlertInfo
            {
                IsEnabled = value.Enabled,
                Timeout = value.Timeout 
            };
        }

        /// <summary>
        /// This is lazy: the mapping runs only when the result is enumerated.
        /// </summary>
        public static IEnumerable<BackupType> ToDesktopData(this IEnumerable<DbSqlBackupType> backupTypes)
        {
            foreach (var backupType in backupTypes)
            {
                // Log and truncate-log hints both map to Log. Any other SQL type maps to
                // default(BackupType) instead of throwing.
                yield return backupType.BackupType switch
                {
                    SqlBackupType.FullBackup or SqlBackupType.FullCopyOnlyBackup => BackupType.Full,
                    SqlBackupType.DifferentialBackup => BackupType.Diff,
                    SqlBackupType.TransactionLogBackup or(SqlBackupType.TruncateLogHint) => BackupType.Log,
                    SqlBackupType.FileGroupOrFileBackup => BackupType.File,
                    _ => default(BackupType)
                };
            }
        }

        /// <summary>
        /// A null channel gives null, so callers must expect a null result.
        /// </summary>
        public static BaseNotificationChannelInfo ToDesktopData(this NotificationChannelDataInfo value)
        {
            
            if (value == null)
            {
                return null;
            }

            BaseNotificationChannelInfo notificationChannelInfo;
            var type = value.NotificationType;
            // A single serializer is used for every branch and disposed when the method returns.
            using var serializer = new global::DorneDex.Destination.Provider.Data.XDataSerializer(true);
            switch (type)
            {
                case global::PRINORA.Channel.Contract.DataContract.Notification.NotificationChannelType.Discord:
                    // This is the only branch that reads WebhookUrl without a null check on the
                    // loaded settings. The other channel types pass a null URL through when
                    // nothing is loaded.
                    var discordSettings = serializer.Load<DiscordSettings>(value.NotificationSettings);
                    notificationChannelInfo = new DiscordNotificationChannelInfo
                    {
                        WebhookUrl = discordSettings.WebhookUrl
                    };
                    break;
                case global::PRINORA.Channel.Contract.DataContract.Notification.NotificationChannelType.Slack:
                    var slackSettings = serializer.Load<SlackSettings>(value.NotificationSettings);
                    notificationChannelInfo = new SlackNotificationChannelInfo
                    {
                        WebhookUrl = slackSettings?.WebhookUrl
                    };
                    break;
                case global::PRINORA.Channel.Contract.DataContract.Notification.NotificationChannelType.MsTeams:
                    var msTeamsSettings = serializer.Load<MsTeamsSettings>(value.NotificationSettings);
                    notificationChannelInfo = new MsTeamsNotificationChannelInfo
                    {
                        WebhookUrl = msTeamsSettings?.WebhookUrl
                    };
                    break;
                case global::PRINORA.Channel.Contract.DataContract.Notification.NotificationChannelType.CustomWebhook:
                    var customWebhookSettings = serializer.Load<CustomWebhookSettings>(value.NotificationSettings);
                    notificationChannelInfo = new CustomWebhookNotificationChannelInfo()
                    {
                        WebhookUrl = customWebhookSettings?.WebhookUrl,
                        ContentType = customWebhookSettings?.ContentType,
                        Body = customWebhookSettings?.Body
                    };
                    break;
                default:
                    // Every channel type this switch does not list throws, so a new channel type
                    // needs a case both here and in ToServiceData.
                    throw new InvalidOperationException(
                        $"The notification channel type {type} is not supported. Class: \"{typeof(Convectors).FullName}\".");
            }

            // The id and name are shared by every channel type, so they are set once after the
            // type-specific object is built.
            notificationChannelInfo.NotificationChannelId = value.NotificationChannelId;
            notificationChannelInfo.Name = value.Name;
            return notificationChannelInfo;
        }

        /// <summary>
        /// The inverse of the conversion above. It picks the stored channel type from the runtime
        /// class of the desktop object and serializes only the type-specific fields into
        /// NotificationSettings.
        /// </summary>
        public static NotificationChannelDataInfo ToServiceData(this BaseNotificationChannelInfo baseNotificationChannelInfo)
        {
            string notificationSettings = null;
            global::Net.Tortevik.DorneDex.Log.Notification.NotificationChannelType type;
            using var serializer = new global::DorneDex.Destination.Provider.Data.XDataSerializer(true);
            switch (baseNotificationChannelInfo)
            {
                case DiscordNotificationChannelInfo discord:
                    notificationSettings = serializer.Serialize(new DiscordSettings
                    {
                        WebhookUrl = discord.WebhookUrl
                    });
                    type = global::Net.Tortevik.DorneDex.Log.Notification.NotificationChannelType.Discord;
                    break;
                case SlackNotificationChannelInfo slack:
                    notificationSettings = serializer.Serialize(new SlackSettings
                    {
                        WebhookUrl = slack.WebhookUrl
                    });
                    type = global::Net.Tortevik.DorneDex.Log.Notification.NotificationChannelType.Slack;
                    break;
                case MsTeamsNotificationChannelInfo msTeams:
                    notificationSettings = serializer.Serialize(new MsTeamsSettings
                    {
                        WebhookUrl = msTeams.WebhookUrl
                    });
                    type = global::Net.Tortevik.DorneDex.Log.Notification.NotificationChannelType.MsTeams;
                    break;
                case CustomWebhookNotificationChannelInfo custom:
                    notificationSettings = serializer.Serialize(new CustomWebhookSettings()
                    {
                        WebhookUrl = custom.WebhookUrl,
                        ContentType = custom.ContentType,
                        Body = custom.Body
                    });
                    type = global::Net.Tortevik.DorneDex.Log.Notification.NotificationChannelType.CustomWebhook;
                    break;
                default:
                    // Only the four known subclasses are accepted. The base class itself, or any
                    // other subclass, throws.
                    throw new InvalidOperationException($"The notification channel type {baseNotificationChannelInfo.GetType()} is not supported.");
            }

            // The id falls back to 0 when it is null, and the name is copied as is.
            return new NotificationChannelDataInfo
            {
                NotificationChannelId = baseNotificationChannelInfo?.NotificationChannelId ?? 0,
                NotificationType = type,
                Name = baseNotificationChannelInfo?.Name,
                NotificationSettings = notificationSettings
            };
        }

        /// <summary>
        /// Builds the per-job notification settings string stored for a channel. BackupTypes is
        /// read from value without a null check, so value and its BackupTypes must be non-null.
        /// </summary>
        public static string ToJobNotificationSettingsString(this JobNotificationChannelInfo value)
        {
            var jobNotificationSettings = new JobNotificationSettings
            {
                IsSuccessEnabled = value?.IsSuccessEnabled ?? false,
                IsFailureEnabled = value?.IsFailureEnabled ?? false,
                BackupTypes = value.BackupTypes
                    .Select(backupType => (Tortevik.SqlServerMeta.BackupType)backupType)
                    .Distinct().ToArray()
            };
            using var serializer = new global::DorneDex.Destination.Provider.Data.XDataSerializer(true);
            return serializer.Serialize(jobNotificationSettings);
        }

        /// <summary>
        /// Combines the per-job settings with the channel's own name and type.
        /// notificationChannelDataInfo must be non-null.
        /// </summary>
        public static JobNotificationChannelInfo ToDesktopData(this JobNotificationChannelDataInfo value, NotificationChannelDataInfo notificationChannelDataInfo)
        {
            var notificationChannelInfo = new JobNotificationChannelInfo
            {
                NotificationChannelShortInfo = new NotificationChannelShortInfo
                {
                    Id = value.NotificationChannelId,
                    Name = notificationChannelDataInfo.Name,
                    NotificationChannelType = notificationChannelDataInfo.NotificationType
                }
            };

            // A job-channel link without stored settings is treated as invalid and throws, rather
            // than defaulting to disabled.
            if (string.IsNullOrEmpty(value.JobNotificationSettings) == false)
            {
                var serializer = new global::DorneDex.Destination.Provider.Data.XDataSerializer(true);
                var jobNotificationSettings = serializer.Load<JobNotificationSettings>(value.JobNotificationSettings);
                notificationChannelInfo.IsSuccessEnabled = jobNotificationSettings.IsSuccessEnabled;
                notificationChannelInfo.IsFailureEnabled = jobNotificationSettings.IsFailureEnabled;
                // Enum values go back to the client as raw bytes, the reverse of the cast in
                // ToJobNotificationSettingsString. An empty array is used when nothing else is
                // produced.
                notificationChannelInfo.BackupTypes = jobNotificationSettings?.BackupTypes.Select(x => (byte)x).ToArray() ?? Array.Empty<byte>();
            }
            else
            {
                throw new InvalidOperationException($"The JobNotificationSettings property is null or empty. Class: \"{typeof(Convectors).FullName}\".");
            }

            return notificationChannelInfo;
        }
        
        public static global::PRINORA.Channel.Contract.DataContract.JobInfo.Scripts.ScriptsInfo ToDesktopData(
            this IJobScripts jobScripts)
        {
            return new global::PRINORA.Channel.Contract.DataContract.JobInfo.Scripts.ScriptsInfo()
            {
                // Scripts count as enabled when Enabled was never set (null).
                IsEnabled = jobScripts.Enabled.GetValueOrDefault(true),
                After = jobScripts.ScriptsAfter.Select(i => i.ToDesktopData()).ToArray(),
                Before = jobScripts.ScriptsBefore.Select(i => i.ToDesktopData()).ToArray()
            };
        }

        /// <summary>
        /// The names differ between the models: KeepMonths/KeepDays on the service side become
        /// Months/Days on the desktop side.
        /// </summary>
        public static KeepInfo ToDesktopData(this IKeepInfo x)
        {
            return new KeepInfo
            {
                Months = x.KeepMonths,
                Days = x.KeepDays
            };
        }
        
        /// <summary>
        /// The reverse of the mapping above. It builds the concrete Destination.Core KeepInfo
        /// behind the interface.
        /// </summary>
        public static IKeepInfo ToServiceData(this KeepInfo x)
        {
            return new global::Net.Tortevik.DorneDex.Destination.Core.KeepInfo
            {
                KeepMonths = x.Months,
                KeepDays = x.Days
            };
        }
        
        /// <summary>
        /// A one-to-one copy of the weekly, monthly and yearly retention fields, including the
        /// month that anchors yearly copies.
        /// </summary>
        public static GfsKeepInfo ToDesktopData(this IGfsKeepInfo x)
        {
            return new GfsKeepInfo
            {
                WeeklyEnabled = x.WeeklyEnabled,
                WeeklyWeeks = x.WeeklyWeeks,
                MonthlyEnabled = x.MonthlyEnabled,
                MonthlyMonths = x.MonthlyMonths,
                YearlyEnabled = x.YearlyEnabled,
                YearlyYears = x.YearlyYears,
                YearlyAnchorMonth = x.YearlyAnchorMonth
            };
        }
   
        /// <summary>
        /// The reverse copy into the concrete Destination.Core GfsKeepInfo. Any new retention field
        /// has to be added in both directions.
        /// </summary>
        public static IGfsKeepInfo ToServiceData(this GfsKeepInfo x)
        {
            return new global::Net.Tortevik.DorneDex.Destination.Core.GfsKeepInfo
            {
                WeeklyEnabled = x.WeeklyEnabled,
                WeeklyWeeks = x.WeeklyWeeks,
                MonthlyEnabled = x.MonthlyEnabled,
                MonthlyMonths = x.MonthlyMonths,
                YearlyEnabled = x.YearlyEnabled,
                YearlyYears = x.YearlyYears,
                YearlyAnchorMonth = x.YearlyAnchorMonth
            };
        }
    }
}
