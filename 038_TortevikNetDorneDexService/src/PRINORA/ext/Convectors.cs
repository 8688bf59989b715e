/*
 * Converts job, schedule, destination, notification, license and proxy settings in both directions
 * between the data contracts the desktop client uses and the service's own job, log and
 * destination models. ToDesktopData and ToDesktopInfo read service or log objects and build the
 * contract objects sent to the client. ToServiceData, ToService, ToJobDestinationService and the
 * configuration builders turn client input back into service objects. Most methods are stateless
 * extension methods that copy fields and translate enums through switch tables, and they throw on
 * values a table does not cover. A few read the database handlers, the Quartz scheduler, the
 * license state or the service context passed to them. The large job and schedule converters call
 * the small ones, so changing one enum table changes every job path that goes through it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using NLog;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Client.Resources.Data;
using Net.Tortevik.DorneDex.Context.Context.Data;
using Net.Tortevik.DorneDex.Job.Business.Common.Job;
using Net.Tortevik.DorneDex.Job.Business.Common.Scheduler;
using Net.Tortevik.DorneDex.Log.Trace;
using Net.Tortevik.DorneDex.Messages.Data.Job;
using Net.Tortevik.DorneDex.Provider.Context;
using Net.Tortevik.DorneDex.Tools;
using Tortevik.Net.DorneDex.Service.Scheduler;
using Quartz;
using PRINORA.Channel.Contract.DataContract;
using PRINORA.Channel.Contract.DataContract.Destination;
using PRINORA.Channel.Contract.DataContract.Destination.Box;
using PRINORA.Channel.Contract.DataContract.Destination.Folder;
using PRINORA.Channel.Contract.DataContract.Destination.GoogleDrive;
using PRINORA.Channel.Contract.DataContract.Destination.OneDrive4Business;
using PRINORA.Channel.Contract.DataContract.Destination.YandexDisk;
using PRINORA.Channel.Contract.DataContract.Enum;
using PRINORA.Channel.Contract.DataContract.JobLog;
using PRINORA.Channel.Contract.DataContract.ScheduleInfo;
using PRINORA.Channel.Contract.DataContract.RestoreOnAnotherComputer;
using Tortevik.Net.DorneDex.Service.PRINORA.ext;
using Net.Tortevik.DorneDex.Destination.Core;
using Net.Tortevik.DorneDex.Job.Business.Common.Archive;
using Net.Tortevik.DorneDex.Job.Business.Common.Email;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Net.Tortevik.DorneDex.Job.Core.Scripting;
using Net.Tortevik.DorneDex.Log.ClientContent;
using Net.Tortevik.DorneDex.Log.Notification;
using PRINORA.Channel.Contract.DataContract.JobInfo.Email;
using PRINORA.Channel.Contract.DataContract.Notification;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Net.Tortevik.DorneDex.Destination.Amazon.S3.Impl;
using Net.Tortevik.DorneDex.Destination.Amazon.S3.Impl.S3Compatible;
using Net.Tortevik.DorneDex.Destination.Folder;
using Net.Tortevik.DorneDex.Destination.Ftp.Impl;
using Net.Tortevik.DorneDex.Job.Business.Base;
using Net.Tortevik.DorneDex.Log.Core;
using Tortevik.Net.DorneDex.Service.Context;
using Tortevik.Net.DorneDex.Service.PRINORA.WebLog;
using Tortevik.NET.DorneDex.Job.MySql.impl;
using Tortevik.NET.DorneDex.Job.Sql.Impl;
using Tortevik.NET.DorneDex.Job.Sql.Impl.Scripting;
using PRINORA.Channel.Contract.DataContract.Destination.Azure;
using PRINORA.Channel.Contract.DataContract.Destination.AmazonS3;
using PRINORA.Channel.Contract.DataContract.Destination.BackBlaze;
using PRINORA.Channel.Contract.DataContract.Destination.Dropbox;
using PRINORA.Channel.Contract.DataContract.Destination.Ftp;
using PRINORA.Channel.Contract.DataContract.Destination.OneDrive;
using PRINORA.Channel.Contract.DataContract.Destination.S3Compatible;
using PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption;
using PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption.Common;
using PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption.PhpMyAdmin;
using PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption.PostgreSql;
using PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption.Sql;
using PRINORA.Channel.Contract.DataContract.JobInfo.Compression;
using PRINORA.Channel.Contract.DataContract.JobInfo.FolderBackup;
using DorneDex.Destination.AzureStorage2.Impl;
using DorneDex.Destination.BackBlaze.Impl;
using DorneDex.Destination.Dropbox.Impl;
using DorneDex.Destination.GoogleDrive.Impl;
using global::PRINORA.Channel.Contract.DataContract;
using global::Net.Tortevik.DorneDex.Job.Business.Base;
using global::Net.Tortevik.DorneDex.Job.Business.Common.Archive;
using global::Net.Tortevik.DorneDex.Messages.Data.Job;
using global::DorneDex.Job.PostgreSql.Impl;
using global::DorneDex.Job.PostgreSql.Impl.Local;
using global::Net.Tortevik.DorneDex.Job.Business.Interface;
using global::Net.Tortevik.DorneDex.Job.Business.Common.Email;
using global::Net.Tortevik.DorneDex.Job.Business.Common.Job;
using Tortevik.NET.DorneDex.Job.PhpMySql.Scraping.Export;
using Tortevik.Net.DorneDex.Service.State.States;
using Tortevik.Net.DorneDex.Service.State.States.Ext;
using Rebex.Net;
using PRINORA.Channel.Contract.DataContract.JobInfo.JobCredentials;
using PRINORA.Channel.Contract.DataContract.Proxy;
using global::Net.Tortevik.Client.Box.Core.Provider.Model;
using global::Net.Tortevik.Client.Common.SyncToGlobalDB;
using global::Net.Tortevik.Client.GoogleDrive.Business.Model;
using global::Net.Tortevik.Client.OneDrive.Business.Model;
using global::Net.Tortevik.Client.OneDrive4Business.Business.Model;
using global::Net.Tortevik.Client.YandexDisk.Business.Model;
using global::PRINORA.Channel.Contract.DataContract.Destination.AmazonS3;
using global::Net.Tortevik.PRINORA.Defs.Destination.S3Compatible;
using global::Net.Tortevik.DorneDex.Defs;
using global::Net.Tortevik.DorneDex.Defs.Communication;
using global::Net.Tortevik.DorneDex.Destination.Amazon.S3.Impl;
using global::Net.Tortevik.DorneDex.Destination.Amazon.S3.Impl.S3Compatible;
using global::Net.Tortevik.DorneDex.Destination.Box.Impl;
using global::Net.Tortevik.DorneDex.Destination.Core;
using global::DorneDex.Destination.Dropbox.Impl;
using global::Net.Tortevik.DorneDex.Destination.Ftp.Impl;
using global::DorneDex.Destination.GoogleDrive.Impl;
using global::Net.Tortevik.DorneDex.Destination.OneDrive.Impl;
using global::Net.Tortevik.DorneDex.Destination.OneDrive4Business.Impl;
using global::Net.Tortevik.DorneDex.Destination.YandexDisk.Impl;
using global::Net.Tortevik.DorneDex.Log.ClientContent;
using static global::Net.Tortevik.DorneDex.Provider.Context.ProductInfo;
using global::PRINORA.Channel.Contract.DataContract.Destination.BackBlaze;
using global::PRINORA.Channel.Contract.DataContract.Destination.Box;
using global::PRINORA.Channel.Contract.DataContract.Destination.GoogleDrive;
using global::PRINORA.Channel.Contract.DataContract.Destination.OneDrive;
using global::PRINORA.Channel.Contract.DataContract.Destination.OneDrive4Business;
using global::PRINORA.Channel.Contract.DataContract.Destination.S3Compatible;
using global::PRINORA.Channel.Contract.DataContract.Destination.YandexDisk;
using global::PRINORA.Channel.Contract.DataContract.JobInfo;
using global::PRINORA.Channel.Contract.DataContract.License;
using global::DorneDex.Destination.AzureStorage2.Impl;
using global::DorneDex.Destination.BackBlaze.Impl;
using Net.Tortevik.DorneDex.Client.Resources;
using Net.Tortevik.DorneDex.Defs.Communication;
using Net.Tortevik.DorneDex.Job.Business.Common.Destination;
using Net.Tortevik.DorneDex.Job.Business.Common.Folder;
using Net.Tortevik.DorneDex.Job.Business.Common.JobScripting;
using Net.Tortevik.DorneDex.Job.Core.RestoreJob;
using Net.Tortevik.DorneDex.Log.RestoreJob;
using Net.Tortevik.DorneDex.Messages.Data.Job.Email;
using Tortevik.NET.DorneDex.Job.Sql.Impl.Restore;
using PRINORA.Channel.Contract.DataContract.JobInfo;
using PRINORA.Channel.Contract.DataContract.JobInfo.DatabaseBackup;
using PRINORA.Channel.Contract.DataContract.JobInfo.Scripts;
using PRINORA.Channel.Contract.DataContract.Restore;
using DorneDex.Job.PostgreSql.Impl;
using DorneDex.Job.PostgreSql.Impl.Local;
using Tortevik.NET.DorneDex.Job.MySql.impl.Connection;
using Tortevik.NET.DorneDex.Job.PhpMySql.Impl;
using Tortevik.NET.DorneDex.Job.PhpMySql.Impl.Connection;
using Severity = Net.Tortevik.DorneDex.Log.Core.Severity;
using SmtpInfo = Net.Tortevik.DorneDex.Job.Business.Common.Email.SmtpInfo;
using BackupObjectStatus = PRINORA.Channel.Contract.DataContract.Enum.BackupObjectStatus;
using SshHostKeyAlgorithm = Rebex.Net.SshHostKeyAlgorithm;
using ScriptingBackupOptions = Tortevik.NET.DorneDex.Job.Sql.Impl.Scripting.ScriptingBackupOption;
using ExportOptions = Tortevik.NET.DorneDex.Job.PhpMySql.Scraping.Export.ExportOptions;

namespace Tortevik.Net.DorneDex.Service.PRINORA.ext
{
    using BackupInfo = global::PRINORA.Channel.Contract.DataContract.ScheduleInfo.BackupInfo;
    using BackupType = global::PRINORA.Channel.Contract.DataContract.BackupType;
    using CompressionInfo = global::PRINORA.Channel.Contract.DataContract.JobInfo.Compression.CompressionInfo;
    using JobCredentialsInfo = global::PRINORA.Channel.Contract.DataContract.JobInfo.JobCredentials.JobCredentialsInfo;
    using CompressionLevel = global::PRINORA.Channel.Contract.DataContract.JobInfo.Compression.CompressionLevel;
    using CompressionMethod = global::PRINORA.Channel.Contract.DataContract.JobInfo.Compression.CompressionMethod;
    using CompressionPriority = global::PRINORA.Channel.Contract.DataContract.JobInfo.Compression.CompressionPriority;
    using EmailInfo = global::PRINORA.Channel.Contract.DataContract.JobInfo.Email.EmailInfo;
    using EncryptionMethod = global::PRINORA.Channel.Contract.DataContract.JobInfo.Compression.EncryptionMethod;
    using GfsKeepInfo = global::PRINORA.Channel.Contract.DataContract.Destination.GfsKeepInfo;
    using KeepInfo = global::PRINORA.Channel.Contract.DataContract.Destination.KeepInfo;
    using ObjectBackupType = global::Net.Tortevik.DorneDex.Job.Business.Common.Backup.ObjectBackupType;
    using BackupOption = global::PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption;
    using BaseBackupOptionsInfo = global::PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption.BaseBackupOptionsInfo;
    using Compression = global::PRINORA.Channel.Contract.DataContract.JobInfo.Compression;
    using DataBackupInfo = global::PRINORA.Channel.Contract.DataContract.JobInfo.DatabaseBackup.DataBackupInfo;
    using DatabaseBackupInfo = global::Tortevik.NET.DorneDex.Job.Sql.Impl.DatabaseBackupInfo;
    using DbInfo = global::PRINORA.Channel.Contract.DataContract.JobInfo.DatabaseBackup.DbInfo;
    using Email = global::PRINORA.Channel.Contract.DataContract.JobInfo.Email;
    using EmailAdvancedSettingsInfo = global::PRINORA.Channel.Contract.DataContract.JobInfo.Email.EmailAdvancedSettingsInfo;
    using MySql = global::PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption.MySql;
    using MySqlBackupOptionsInfo = global::PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption.MySql.MySqlBackupOptionsInfo;
    using PhpMyAdmin = global::PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption.PhpMyAdmin;
    using PhpMyAdminBackupOptionsInfo = global::PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption.PhpMyAdmin.PhpMyAdminBackupOptionsInfo;
    using PostgreSql = global::PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption.PostgreSql;
    using PostgreSqlBackupOptionsInfo = global::PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption.PostgreSql.PostgreSqlBackupOptionsInfo;
    using Sql = global::PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption.Sql;
    using BackupObjectType = global::Net.Tortevik.DorneDex.Destination.Core.BackupObjectType;
    using BaseJobInfo = global::PRINORA.Channel.Contract.DataContract.JobInfo.BaseJobInfo;
    using IBackupObjectType = global::Net.Tortevik.DorneDex.Destination.Core.IBackupObjectType;
    using JobInfoBase = global::Net.Tortevik.DorneDex.Job.Business.Base.JobInfoBase;
    using JobType = global::Net.Tortevik.DorneDex.Job.Business.Common.Job.JobType;
    using RestoreJobInfo = global::PRINORA.Channel.Contract.DataContract.Restore.RestoreJobInfo;
    using ServiceFolderBackupInfo = global::Net.Tortevik.DorneDex.Job.Business.Common.Folder.FolderBackupInfo;
    using FolderBackupInfo = global::PRINORA.Channel.Contract.DataContract.JobInfo.FolderBackup.FolderBackupInfo;
    using JobCredentialsTestResult = global::Net.Tortevik.DorneDex.Log.ClientContent.JobCredentialsTestResult;
    using TestResult = global::PRINORA.Channel.Contract.DataContract.JobInfo.JobCredentials.TestResult;
    using ServiceFolderInfo = global::Net.Tortevik.DorneDex.Job.Business.Common.Folder.FolderSource;
    using Dropbox = global::PRINORA.Channel.Contract.DataContract.Destination.Dropbox;
    using FtpProtocol = global::PRINORA.Channel.Contract.DataContract.Destination.Ftp.FtpProtocol;
    using FtpSslMode = global::Rebex.Net.FtpSslMode;
    public static partial class Convectors
    {
        /// <summary>
        /// Token type written into every cloud access token built by the ToService methods near the
        /// end of the class. Dropbox, Google Drive, OneDrive, OneDrive for Business, Box and Yandex
        /// Disk all receive this same value, so changing it changes the token type for every one of
        /// those destinations at once.
        /// </summary>
        public const string BearerTokenType = "Bearer";
        public const string OAuthTokenType = "OAuth";

        /// <summary>
        /// Maps a destination contract object to its DestinationType by testing its runtime type
        /// against each case in turn. Type patterns never match null, so a null argument falls to
        /// the default and returns Unknown instead of throwing, as does any contract type not
        /// listed. A new destination contract needs its own case here, or it will be reported as
        /// Unknown.
        /// </summary>
        public static DestinationType ToPrinoraDestinationType(this BaseJobDestintionInfo baseJobDestintionInfo)
        {
            switch (baseJobDestintionInfo)
            {
                case JobDestinationFolderInfo _:
                    return DestinationType.Folder;
                case global::PRINORA.Channel.Contract.DataContract.Destination.Ftp.JobDestinationFtpInfo _:
                    return DestinationType.Ftp;
                case global::PRINORA.Channel.Contract.DataContract.Destination.AmazonS3.JobDestinationAmazonS3Info _:
                    return DestinationType.AmazonS3;
                case global::PRINORA.Channel.Contract.DataContract.Destination.S3Compatible.JobDestinationS3CompatibleInfo _:
                    return DestinationType.S3Compatible;
                case global::PRINORA.Channel.Contract.DataContract.Destination.Azure.JobDestinationAzureInfo _:
                    return DestinationType.Azure;
                case global::PRINORA.Channel.Contract.DataContract.Destination.Dropbox.JobDestinationDropboxInfo _:
                    return DestinationType.Dropbox;
                case JobDestinationGoogleDriveInfo _:
                    return DestinationType.GoogleDrive;
                case JobDestinationOneDrive4BusinessInfo _:
                    return DestinationType.OneDrive4Business;
                case global::PRINORA.Channel.Contract.DataContract.Destination.OneDrive.JobDestinationOneDriveInfo _:
                    return DestinationType.OneDrive;
                case JobDestinationBoxInfo _:
                    return DestinationType.Box;
                case global::PRINORA.Channel.Contract.DataContract.Destination.BackBlaze.JobDestinationBackBlazeInfoDto _:
                    return DestinationType.BackBlaze;
                case JobDestinationYandexDiskInfoDto _:
                    return DestinationType.YandexDisk;
                default:
                    return DestinationType.Unknown;
            }
        }

        /// <summary>
        /// Converts a stored per-object backup result into the client's result row. A missing
        /// BackupObjectResultId becomes 0. The object type and status are cast straight from their
        /// stored numbers, so the service and contract enums must keep the same underlying values
        /// or the client will show the wrong type or status.
        /// </summary>
        public static JobBackupResultInfo ToDesktopData(this JobBackupObjectResultRecord value)
        {
            return new JobBackupResultInfo
            {
                ObjectId = value.BackupObjectResultId ?? 0,
                ObjectType = (ObjectType)value.ObjectType,
                ObjectName = value.ObjectName,
                FullObjectName = value.FullObjectName,
                BackupObjectStatus = (BackupObjectStatus)value.ObjectStatus,
            };
        }

        /// <summary>
        /// Builds the client's view of one backed-up object, including where it was placed. The
        /// destination's short record is loaded through dbHandler on every call, so converting a
        /// list of N objects makes N destination lookups, one per object, even when they share a
        /// destination.
        /// </summary>
        public static JobObjectBaseInfo ToDesktopData(this global::Net.Tortevik.DorneDex.Log.Trace.BackupObjectInfo backupObjectInfo, ContextDatabaseHandler dbHandler)
        {
            // The destination type, tag and configuration name in the placement come from this
            // loaded record. The path comes from the object's own Folder, and the destination id
            // comes from the object's DestinationId.
            var destinationDataInfo = dbHandler.Destinations.LoadDestinationShortDataInfo(backupObjectInfo.DestinationId);
            return new global::PRINORA.Channel.Contract.DataContract.BackupObjectInfo
            {
                // BackupObjectId is preferred. When it is null the record's own Id is used
                // instead, which must then hold a value or reading Value throws
                // InvalidOperationException. The display size string further down is computed from
                // ArchiveSize, not from the raw Size.
                ObjectId = backupObjectInfo.BackupObjectId ?? backupObjectInfo.Id.Value,
                ObjectType = (ObjectType)backupObjectInfo.ObjectType,
                ObjectName = backupObjectInfo.OriginalObjectName,
                FullObjectName = backupObjectInfo.FullObjectName,
                DestinationPlacePoint = new DestinationPlacePointInfo
                {
                    DestinationId = backupObjectInfo.DestinationId.LocalId,
                    DestinationType = (DestinationType)destinationDataInfo.DestinationType,
                    Tag = destinationDataInfo.Tag,
                    ConfigurationName = destinationDataInfo.DestinationName,
                    Path = backupObjectInfo.Folder
                },
                ArchiveSize = backupObjectInfo.ArchiveSize,
                Size = backupObjectInfo.Size,
                IsSuccess = backupObjectInfo.IsSuccess,
                BackupAt = backupObjectInfo.BackupAt ?? DateTime.MinValue,
                StringSize = DataTools.GetDataSize(backupObjectInfo.ArchiveSize)
            };
        }

        /// <summary>
        /// Builds the execution row for a restore run. Status needs both an end time and a success
        /// flag before it is final: EndTime set with IsSuccess true gives Success, EndTime set with
        /// IsSuccess false gives Fail, and a missing EndTime or IsSuccess gives Running. The counts
        /// and start time are copied as stored.
        /// </summary>
        public static JobExecInfo ToRestoreJobExecInfo(this global::Net.Tortevik.DorneDex.Log.Backup.BackupItemInfo backupItemInfo, Context.ServiceContext serviceContext, global::PRINORA.Channel.Contract.DataContract.Restore.RestoreJobSettingsInfo jobSettingsInfo)
        {
            var job = new JobExecInfo
            {
                Id = backupItemInfo.LocalBackupId ?? 0,
                JobStatus = backupItemInfo.EndTime.HasValue && backupItemInfo.IsSuccess.HasValue ? backupItemInfo.IsSuccess.Value ? JobStatus.Success : JobStatus.Fail : JobStatus.Running,
                ObjectNoSuccess = backupItemInfo.ObjectNoSuccess,
                ObjectSuccess = backupItemInfo.ObjectSuccess,
                StartTime = backupItemInfo.StartTime
            };
            // The stored run type is cast straight to RestoreType when present. Rows without one
            // fall back to the job settings: a job whose options say Restore reports Restore, and
            // any other restore job type reports LogShipping. This fallback reads
            // RestoreJobInfo.RestoreOptions from the settings, so the settings must carry them.
            if (backupItemInfo.RestoreRunType.HasValue)
                job.RestoreType = (Tortevik.SqlServerMeta.Restore.RestoreType)backupItemInfo.RestoreRunType.Value;
            else
                job.RestoreType = jobSettingsInfo.RestoreJobInfo.RestoreOptions.RestoreJobType == SqlServerMeta.Restore.RestoreJobType.Restore ? SqlServerMeta.Restore.RestoreType.Restore : SqlServerMeta.Restore.RestoreType.LogShipping;
            return job;
        }

        /// <summary>
        /// Builds the execution row for a backup run. Unlike the restore variant, status depends
        /// only on IsSuccess: null means Running, true means Success and false means Fail, whether
        /// or not an end time exists. The single-letter backup type code goes through the char
        /// converter below, which throws on a letter it does not know.
        /// </summary>
        public static JobExecInfo ToBackupJobExecInfo(this global::Net.Tortevik.DorneDex.Log.Backup.BackupItemInfo backupItemInfo)
        {
            var job = new JobExecInfo
            {
                Id = backupItemInfo.LocalBackupId ?? 0,
                BackupType = backupItemInfo.BackupType.ToDesktopData(),
                JobStatus = !backupItemInfo.IsSuccess.HasValue ? JobStatus.Running : backupItemInfo.IsSuccess.Value ? JobStatus.Success : JobStatus.Fail,
                ObjectNoSuccessResult = backupItemInfo.ObjectNoSuccessResult,
                ObjectSuccessResult = backupItemInfo.ObjectSuccessResult,
                ObjectNoSuccess = backupItemInfo.ObjectNoSuccess,
                ObjectSuccess = backupItemInfo.ObjectSuccess,
                StartTime = backupItemInfo.StartTime,
                Size = backupItemInfo.ArchiveSize
            };
            return job;
        }

        /// <summary>
        /// Builds a restore row whose BackupAt is the newest backup time among the restore points
        /// recorded for this object. Max over nullable dates returns null when GetRestorePoints
        /// yields nothing, and GetValueOrDefault then turns that into DateTime.MinValue instead of
        /// throwing on an empty sequence.
        /// </summary>
        public static JobObjectBaseInfo ToDesktopData(this global::Net.Tortevik.DorneDex.Log.RestoreJob.RestoreObjectInfo restoreObjectInfo, ContextDatabaseHandler dbHandler, RoutinesDatabaseHandler routinesDatabaseHandler)
        {
            // Id.Value throws InvalidOperationException when the restore object has no id. The id
            // is the key for the restore point query, so an object that was never saved cannot be
            // converted here.
            var backupAt = routinesDatabaseHandler.GetRestorePoints(restoreObjectInfo.Id.Value).Select(x => x.BackupAt).Max();
            return new global::PRINORA.Channel.Contract.DataContract.JobLog.RestoreObjectInfo
            {
                ObjectName = restoreObjectInfo.TargetObjectName,
                BackupAt = backupAt.GetValueOrDefault(),
                RunType = restoreObjectInfo.RunType,
                ObjectState = restoreObjectInfo.RestoreStatus
            };
        }

        /// <summary>
        /// Turns a stored log record into a client log line in three steps: the message text is
        /// rebuilt from the action type and its named parameters, the numeric severity is mapped to
        /// a MessageType, and knowledge-base markers in the text can be rewritten into link markup
        /// when the caller asks for it.
        /// </summary>
        public static JobLogRecord ToDesktopData(this JobBackupLogRecord jobBackupLogRecord, bool modifyKnowLeadgeError )
        {
            // Filled as a side effect of the Select below, which runs while ToDictionary
            // enumerates the parameters. When a parameter named "Code" exists its value becomes
            // the key, and when none exists the key stays empty. Two parameters with the same name
            // make ToDictionary throw ArgumentException, so parameter names must be unique per
            // record.
            var messageKey = string.Empty;
            var message = ExceptionUtility.GetMessageText(jobBackupLogRecord.ActionType, jobBackupLogRecord.BackupLogParamRecords.Select(record =>
                {
                    if (record.ParamName == "Code")
                        messageKey = record.ParamValue;
                    return new KeyValuePair<string, string>(record.ParamName, record.ParamValue);
                }).ToDictionary(pair => pair.Key, pair => pair.Value));

            global::PRINORA.Channel.Contract.DataContract.Enum.MessageType severity;
            // Stored severity codes map as 1 Ok, 2 Info, 3 Warning and 4 Error. Any other number,
            // including 0 or a negative value, is shown as Info, so an unexpected code never makes
            // the conversion fail.
            switch (jobBackupLogRecord.Severity)
            {
                case 4:
                    severity = global::PRINORA.Channel.Contract.DataContract.Enum.MessageType.Error;
                    break;
                case 2:
                    severity =  global::PRINORA.Channel.Contract.DataContract.Enum.MessageType.Info;
                    break;
                case 1:
                    severity =  global::PRINORA.Channel.Contract.DataContract.Enum.MessageType.Ok;
                    break;
                case 3:
                    severity =  global::PRINORA.Channel.Contract.DataContract.Enum.MessageType.Warning;
                    break;
                default:
                    severity =  global::PRINORA.Channel.Contract.DataContract.Enum.MessageType.Info;
                    break;
            }

            // Markers are rewritten only when the caller passes true and the text contains "#[" at
            // all. That cheap substring check skips the regex for ordinary messages, which carry
            // no markers.
            if (modifyKnowLeadgeError && message.Contains("#["))
            {
                // The link base is the product's service home page. The relative "kb?id=..." built
                // below is resolved against it with standard Uri rules, so it replaces the last
                // segment of the base path rather than being appended after it.
                var productUri = new Uri(global::Net.Tortevik.DorneDex.Provider.Context.ProductInfo.ProductProvider.ProductInfo.ServiceHomePage);
                // A marker is # and a bracketed id: a name without brackets, colons or #, a colon,
                // digits, and optionally # with more digits. For "#[sql:12]" the leading # and the
                // brackets are stripped to "sql:12", which is escaped to "sql%3A12". The marker is
                // then replaced by "${", the resolved kb URI, "|", the original "#[sql:12]" and
                // "}". A MatchEvaluator result is inserted literally, so "${" is not read as a
                // substitution.
                message = Regex.Replace(message, @"#\[(?'id'[^\[\]\:#]+\:[0-9]+(#[0-9]+)?)\]", match => "${" + new Uri(productUri, "kb?id=" + Uri.EscapeDataString(match.Value.Remove(0, 1).TrimStart('[').TrimEnd(']'))).AbsoluteUri + "|" + match.Value + "}");
            }

            return new JobLogRecord
            {
                MessageText = message,
                TimeStamp = jobBackupLogRecord.CreatedTime,
                Id = jobBackupLogRecord.LocalId,
                MessageType = severity,
                MessageKey = messageKey
            };
        }

        /// <summary>
        /// Decodes the one-letter backup type stored with a backup. Full, differential and log
        /// letters are accepted in either case, but incremental only as lowercase 'i'. The NUL
        /// character and 'u' mean Unknown. Any other character, including uppercase 'I', throws
        /// ArgumentOutOfRangeException naming this class.
        /// </summary>
        public static BackupType ToDesktopData(this char backupType)
        {
            switch (backupType)
            {
                case 'f':
                case 'F':
                    return BackupType.Full;
                case 'd':
                case 'D':
                    return BackupType.Diff;
                case 'L':
                case 'l':
                    return BackupType.LogTran;
                case 'i':
                    return BackupType.Inc;
                case '\0':
                case 'u':
                    return BackupType.Unknown;
                default:
                    throw new ArgumentOutOfRangeException(nameof (backupType), (object) backupType, "Can't convert to backup type. Class: \"" + typeof (Convectors).FullName + "\".");
            }
        }

        /// <summary>
        /// Only the trigger's settings string is carried over, and it becomes the agent name of the
        /// other computer. No other field of the trigger record reaches the client.
        /// </summary>
        public static RestoreOnAnother ToDesktopData(this JobTriggerDataInfo jobTriggerDataInfo)
        {
            return new RestoreOnAnother
            {
                AgentName = jobTriggerDataInfo.TriggerSettings
            };
        }

        /// <summary>
        /// Plain numeric cast between the service and contract JobType enums, so both must keep
        /// identical underlying values. A number with no matching member passes through unchecked,
        /// with no exception.
        /// </summary>
        public static global::PRINORA.Channel.Contract.DataContract.Enum.JobType ToDesktopData(this global::Net.Tortevik.DorneDex.Job.Business.Common.Job.JobType jobType)
        {
            return (global::PRINORA.Channel.Contract.DataContract.Enum.JobType)jobType;
        }

        /// <summary>
        /// Each weekday flag is true when at least one BusinessDay in the collection has that day.
        /// Duplicate days are harmless, and an empty collection gives all seven flags false. The
        /// code runs seven separate Any scans over the same collection.
        /// </summary>
        public static BusinessDays ToDesktopData(this ICollection<BusinessDay> businessDays)
        {
            return new BusinessDays
            {
                Monday = businessDays.Any(day => day.DayOfWeek == global::Net.Tortevik.DorneDex.Job.Business.Common.Scheduler.DayOfWeek.Monday),
                Friday = businessDays.Any(day => day.DayOfWeek == global::Net.Tortevik.DorneDex.Job.Business.Common.Scheduler.DayOfWeek.Friday),
                Saturday = businessDays.Any(day => day.DayOfWeek == global::Net.Tortevik.DorneDex.Job.Business.Common.Scheduler.DayOfWeek.Saturday),
                Sunday = businessDays.Any(day => day.DayOfWeek == global::Net.Tortevik.DorneDex.Job.Business.Common.Scheduler.DayOfWeek.Sunday),
                Thursday = businessDays.Any(day => day.DayOfWeek == global::Net.Tortevik.DorneDex.Job.Business.Common.Scheduler.DayOfWeek.Thursday),
                Tuesday = businessDays.Any(day => day.DayOfWeek == global::Net.Tortevik.DorneDex.Job.Business.Common.Scheduler.DayOfWeek.Tuesday),
                Wednesday = businessDays.Any(day => day.DayOfWeek == global::Net.Tortevik.DorneDex.Job.Business.Common.Scheduler.DayOfWeek.Wednesday)
            };
        }

        /// <summary>
        /// Copies one backup kind's schedule: enabled flag, interval and schedule type. NextStart
        /// is not set here. The schedule converter below fills it afterwards, and only for kinds
        /// that are enabled.
        /// </summary>
        public static BackupInfo ToDesktopData(this Tortevik.NET.DorneDex.Job.Sql.Impl.ScheduleBackupOptions backupInfo)
        {
            return new BackupInfo
            {
                Interval = backupInfo.Interval,
                Enabled = backupInfo.Enabled,
                ScheduleType = backupInfo.ScheduleType
            };
        }

        /// <summary>
        /// Schedule offered for a new job: every weekday on, the days-of-month filter off with an
        /// empty day list, and only full backups enabled. The other kinds start off but already
        /// carry intervals, so switching one on gives it a usable value.
        /// </summary>
        public static global::PRINORA.Channel.Contract.DataContract.ScheduleInfo.ScheduleInfo GetDefaultScheduleValue()
        {
            // All four kinds use Direct scheduling. Their intervals are computed as 1*1440*60 =
            // 86,400 for full, 12*60*60 = 43,200 for differential, and 60*60 = 3,600 each for log
            // and incremental, all in the unit the scheduler uses for Interval.
            return new global::PRINORA.Channel.Contract.DataContract.ScheduleInfo.ScheduleInfo
            {
                // All seven days are switched on, so a new job is not limited by weekday until the
                // user changes it.
                BusinessDays = new BusinessDays
                {
                    Monday = true,
                    Saturday = true,
                    Thursday = true,
                    Wednesday = true,
                    Sunday = true,
                    Tuesday = true,
                    Friday = true,
                },
                DaysOfMonth = new DaysOfMonthInfo
                {
                    IsEnabled = false,
                    Days = string.Empty
                },
                FullBackup = new BackupInfo
                {
                    Enabled = true,
                    Interval = 1 * 1440 * 60,
                    ScheduleType = ScheduleType.Direct
                },
                DiffBackup = new BackupInfo
                {
                    Enabled = false,
                    Interval = 12 * 60 * 60,
                    ScheduleType = ScheduleType.Direct
                },
                LogTranBackup = new BackupInfo
                {
                    Enabled = false,
                    Interval = 60 * 60,
                    ScheduleType = ScheduleType.Direct
                },
                IncBackup = new BackupInfo
                {
                    Enabled = false,
                    Interval = 60 * 60,
                    ScheduleType = ScheduleType.Direct
                }
            };
        }

        /// <summary>
        /// Converts the service schedule to the client's form. It adds the next planned start of
        /// each backup kind, taken from the Quartz scheduler, and turns the stored business-time
        /// intervals back into one start and one end time placed on today's date.
        /// </summary>
        public static global::PRINORA.Channel.Contract.DataContract.ScheduleInfo.ScheduleInfo ToDesktopData(this global::Net.Tortevik.DorneDex.Job.Business.Common.Scheduler.ScheduleInfo scheduleInfo, JobId jobId, IScheduler scheduler)
        {
            var desktopSheduleInfo = new global::PRINORA.Channel.Contract.DataContract.ScheduleInfo.ScheduleInfo
            {
                // StartAt is converted with ToLocalTime here. ToServiceData converts it back with
                // ToUniversalTime, so the service keeps UTC and the client sees local time.
                StartAt = scheduleInfo.StartAt.ToLocalTime(),
                FullBackup = ToDesktopData(scheduleInfo.FullBackupOptions),
                DiffBackup = ToDesktopData(scheduleInfo.DiffBackupOptions),
                LogTranBackup = ToDesktopData(scheduleInfo.LogTranBackupOptions),
                IncBackup = ToDesktopData(scheduleInfo.IncBackupOptions),
                Enabled = scheduleInfo.Enabled,
                BusinessDays = ToDesktopData(scheduleInfo.BusinessDays),
                DaysOfMonth = new DaysOfMonthInfo
                {
                    IsEnabled = scheduleInfo.MonthDaysEnabled,
                    Days = scheduleInfo.MonthDays
                },
                AllowedDailyBusinessTime = scheduleInfo.DailyBulinessTime.Count > 0,
                RunMissedBackup = scheduleInfo.RunMissedBackup,

            };
            // Next run times are looked up only for an enabled schedule. For a disabled one every
            // NextStart stays unset, and the scheduler is not queried at all.
            if (desktopSheduleInfo.Enabled)
            {
                // The scheduler's planned executions for this job are corrected through
                // CorrectBackupList together with the business-time intervals. All four
                // SetTimeNextExecution calls below read from this one array, so the scheduler is
                // queried once per conversion.
                var backupList = BackupJob.CorrectBackupList(BackupJob.GetNextJobExecutionList(scheduler, jobId), jobId, scheduler, scheduleInfo.DailyBulinessTime);
                SetTimeNextExecution(desktopSheduleInfo.FullBackup, backupList, BackupType.Full);

                SetTimeNextExecution(desktopSheduleInfo.DiffBackup, backupList, BackupType.Diff);

                SetTimeNextExecution(desktopSheduleInfo.LogTranBackup, backupList, BackupType.LogTran);

                SetTimeNextExecution(desktopSheduleInfo.IncBackup, backupList, BackupType.Inc);
            }

            // AllowedDailyBusinessTime was set above from whether any interval is stored, so this
            // branch runs only when at least one interval exists.
            if (desktopSheduleInfo.AllowedDailyBusinessTime)
            {

                // The start comes from the first interval's BeginAt, placed on today's date with
                // hours, minutes and seconds kept. A null first interval or a null BeginAt leaves
                // the start at its default.
                var time = scheduleInfo.DailyBulinessTime.FirstOrDefault();
                if (time != null && time.BeginAt != null)
                    desktopSheduleInfo.DailyBusinessTimeStart = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, time.BeginAt.Value.Hours, time.BeginAt.Value.Minutes, time.BeginAt.Value.Seconds);
                // A window crossing midnight is stored by ToServiceData as two intervals, so with
                // exactly two the end is read from the second one. For 22:00 to 06:00 the
                // intervals are 22:00–23:59:59 and 00:00–06:00, so the start reads 22:00 from the
                // first and the end 06:00 from the last.
                if (scheduleInfo.DailyBulinessTime.Count == 2)
                {
                    var t2 = scheduleInfo.DailyBulinessTime.Last();
                    if (t2.EndAt != null)
                        desktopSheduleInfo.DailyBusinessTimeEnd = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, t2.EndAt.Value.Hours, t2.EndAt.Value.Minutes, t2.EndAt.Value.Seconds);
                }
                else
                {
                    // With one interval, or more than two, the end is read from the first
                    // interval's EndAt. A null EndAt leaves the end at its default.
                    if (time?.EndAt != null)
                        desktopSheduleInfo.DailyBusinessTimeEnd = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, time.EndAt.Value.Hours, time.EndAt.Value.Minutes, time.EndAt.Value.Seconds);
                }
            }
            else
            {
                // Without a business window both start and end are set to noon today. The client
                // therefore receives a defined time rather than DateTime's default, while
                // AllowedDailyBusinessTime stays false.
                desktopSheduleInfo.DailyBusinessTimeStart = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 12, 00, 0);
                desktopSheduleInfo.DailyBusinessTimeEnd = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 12, 0, 0);
            }

            return desktopSheduleInfo;
        }
        /// <summary>
        /// Sets NextStart for an enabled backup kind to the first point in the list whose type
        /// letter converts to backupType, shown in local time. A null list or no matching point
        /// gives null, and a disabled kind is left untouched. Each point's letter passes through
        /// the char converter, which throws on an unknown letter.
        /// </summary>
        private static void SetTimeNextExecution(BackupInfo backup, BackupSchedulePointInfo[] list, global::PRINORA.Channel.Contract.DataContract.BackupType backupType)
        {
            if (backup.Enabled)
            {
                backup.NextStart = list?.FirstOrDefault(info => info.BackupType.ToDesktopData() == backupType)?.BackupTime.ToLocalTime();
            }            
        }

        /// <summary>
        /// Copies the credential test's error message and success flag into the client result.
        /// </summary>
        public static TestResult ToDesktopData(this JobCredentialsTestResult desktopData)
        {
            return new TestResult
            {
                ErrorMessage = desktopData.ErrorMessage,
                IsSuccess = desktopData.IsSuccess
            };
        }

        /// <summary>
        /// Maps the Xceed compression level to the client's level: None to Fast, Lowest to Normal,
        /// Normal to Normal1 and Highest to Maximum. Any other Xceed level throws
        /// InvalidOperationException. The opposite direction, ToServiceData further down, accepts
        /// only NormalUltra, NormalFast, Store and NormalNormal.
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

            throw new InvalidOperationException($"The compression level {compressionLevel} is not supported.");
        }

        /// <summary>
        /// Recovers the client's compression method from the service archive method together with
        /// its engine. Zip with the internal engine reads as Tortevik, zip with 7-Zip reads as
        /// StandardZip, and any 7z archive reads as Program whatever its engine. Any other method,
        /// or a zip with another engine, throws InvalidOperationException.
        /// </summary>
        public static CompressionMethod ToDesktopData(this ArchiveMethod archiveMethod, ArchiveEngine engine)
        {
            switch (archiveMethod)
            {
                case ArchiveMethod.MZip:
                    switch (engine)
                    {
                        case ArchiveEngine.EInternal:
                            return CompressionMethod.Tortevik;
                        case ArchiveEngine.E7Zip:
                            return CompressionMethod.StandardZip;
                        default:
                            throw new InvalidOperationException("Invalid engine archive engine.");
                    }
                case ArchiveMethod.M7Zip:
                    return CompressionMethod.Program;
                default:
                    throw new InvalidOperationException("Invalid archiveMethod archive metho.");
            }
        }

        /// <summary>
        /// Priority mapping toward the client. The service's AboveNormal is reported as RealTime,
        /// and ToServiceData maps RealTime back to AboveNormal, so that pair comes back unchanged.
        /// An unlisted service priority throws InvalidOperationException.
        /// </summary>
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
                case global::Net.Tortevik.DorneDex.Job.Business.Common.Archive.CompressionPriority.AboveNormal:
                    return CompressionPriority.RealTime;
                case global::Net.Tortevik.DorneDex.Job.Business.Common.Archive.CompressionPriority.Normal:
                    return CompressionPriority.Normal;
                default:
                    throw new InvalidOperationException("Invalid compressionPriority.");
            }
        }

        /// <summary>
        /// Unlisted Xceed encryption methods fall back to StandardZip rather than throwing, unlike
        /// the compression level and method converters above.
        /// </summary>
        public static EncryptionMethod ToDesktopData(this Xceed.Zip.EncryptionMethod encryptionMethod)
        {
            switch (encryptionMethod)
            {
                case Xceed.Zip.EncryptionMethod.Compatible:
                    return EncryptionMethod.StandardZip;
                case Xceed.Zip.EncryptionMethod.WinZipAes:
                    return EncryptionMethod.Aes;
                case Xceed.Zip.EncryptionMethod.AES128:
                    return EncryptionMethod.Aes128;
                case Xceed.Zip.EncryptionMethod.AES256:
                    return EncryptionMethod.Aes256;
                default:
                    return EncryptionMethod.StandardZip;
            }
        }

        /// <summary>
        /// Combines the enum converters above into the client's compression settings. The method
        /// converter also needs the engine, because the archive method alone cannot tell the
        /// internal zip from the standard zip. An unsupported level, method or priority makes the
        /// whole conversion throw.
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

        /// <summary>
        /// Lists the job's databases for the client and marks each as system when it equals,
        /// ignoring case under the current culture, one of the names returned by the connection's
        /// GetSystemDatabases. The exclusion list is joined into one text with commas and no
        /// spaces.
        /// </summary>
        public static global::PRINORA.Channel.Contract.DataContract.JobInfo.DatabaseBackup.DataBackupInfo ToDesktopData(
            this IDatabaseBackupInfo databaseBackupInfo)
        {
            var connection = databaseBackupInfo.ConnectionInfo;
            // Fetched once and reused inside the per-database Any below, so the system list is
            // read a single time per conversion.
            var systemDbs = connection.DatabaseOperations.GetSystemDatabases();

            // The exclusion join works like this: [a, b, c] becomes "a,b,c" and an empty list
            // becomes an empty string. ToServiceData later splits the same text on commas, so a
            // database name containing a comma would come back as two names.
            return new global::PRINORA.Channel.Contract.DataContract.JobInfo.DatabaseBackup.DataBackupInfo
            {
                DataBases = databaseBackupInfo.Databases.Select(s => new global::PRINORA.Channel.Contract.DataContract.JobInfo.DatabaseBackup.DbInfo
                {
                    IsSystem = systemDbs.Any(s1 => string.Equals(s1, s, StringComparison.CurrentCultureIgnoreCase)),
                    Name = s
                })
                    .ToArray(),
                AllNonSystemDatabases = databaseBackupInfo.AllNonSystemDatabases,
                ExcludeDatabases = databaseBackupInfo.ExcludeDatabases.Aggregate(string.Empty, (current, x) => current + (string.IsNullOrEmpty(current) ? x : "," + x))
            };
        }

        /// <summary>
        /// Copies every SMTP setting from the client into the service model. EmailType is cast
        /// numerically, so both EmailType enums must share their underlying values.
        /// </summary>
        public static EmailAdvancedSettings ToServiceData(this EmailAdvancedSettingsInfo emailAdvancedSettings)
        {
            return new EmailAdvancedSettings
            {
                EmailType = (global::Net.Tortevik.DorneDex.Job.Business.Common.Email.EmailType)emailAdvancedSettings.EmailType,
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
        /// Copies all fields, including EmailType, from the service model into the desktop
        /// settings.
        /// </summary>
        public static EmailAdvancedSettingsInfo ToDesktopData(this EmailAdvancedSettings emailAdvancedSettings)
        {
            return new EmailAdvancedSettingsInfo
            {
                EmailType = (global::PRINORA.Channel.Contract.DataContract.JobInfo.Email.EmailType)emailAdvancedSettings.EmailType,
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
        /// Builds the client's email settings from the concrete service EmailInfo obtained by an
        /// 'as' cast. The success and failure recipients come from the AddressTo of the two
        /// SmtpInfo objects, and the long-run alert is converted only when present.
        /// </summary>
        public static EmailInfo ToDesktopData(this IEmailInfo emailInfo)
        {
            var specificEmailInfo = emailInfo as global::Net.Tortevik.DorneDex.Job.Business.Common.Email.EmailInfo;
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

            // The object made in the initializer carries only the password. When service settings
            // exist it is replaced by a full copy. When they are null the client still receives a
            // non-null settings object, with a null password.
            if (specificEmailInfo.EmailAdvancedSetting != null)
            {
                emailInfoDesktopData.EmailAdvancedSettingsInfo = new EmailAdvancedSettingsInfo
                {
                    Password = specificEmailInfo.EmailAdvancedSetting.Password,
                    UserName = specificEmailInfo.EmailAdvancedSetting.UserName,
                    EnableSsl = specificEmailInfo.EmailAdvancedSetting.EnableSsl,
                    FromEmail = specificEmailInfo.EmailAdvancedSetting.FromEmail,
                    EmailType = (global::PRINORA.Channel.Contract.DataContract.JobInfo.Email.EmailType)specificEmailInfo.EmailAdvancedSetting.EmailType,
                    IsActiveAuth = specificEmailInfo.EmailAdvancedSetting.IsActiveAuth,
                    PortMailServer = specificEmailInfo.EmailAdvancedSetting.PortMailServer,
                    SmtpMailServer = specificEmailInfo.EmailAdvancedSetting.SmtpMailServer
                };
            }

            // Service types are cast to DbSqlBackupType, so each element must be that class or
            // Cast throws InvalidCastException. Full and FullCopy both become Full, and LogTran
            // and LogTranCopy both become LogTran, so Distinct drops the repeats: [Full, FullCopy,
            // Diff] becomes [Full, Diff]. A null service list leaves the client property at its
            // default.
            if (emailInfo.SuccessBackupTypes != null)
            {
                emailInfoDesktopData.SuccessBackupTypes = emailInfo.SuccessBackupTypes
                    .Cast<DbSqlBackupType>()
                    .ToDesktopData()
                    .Distinct()
                    .ToArray();
            }

            return emailInfoDesktopData;
        }

        /// <summary>
        /// Copies the long-run alert switch and its timeout unchanged; ToServiceData below is the
        /// mirror.
        /// </summary>
        public static JobRunsTooLongAlertInfo ToDesktopData(this IJobRunsTooLongAlertSettings value)
        {
            return new JobRunsTooLongAlertInfo
            {
                IsEnabled = value.Enabled,
                Timeout = value.Timeout 
            };
        }

        /// <summary>
        /// Lazily maps each service backup type to the client type. Copy-only variants collapse
        /// into their plain kinds, Folder becomes File, and any unlisted value becomes
        /// default(BackupType), the enum's zero value. Because the method uses yield, nothing runs
        /// until the caller enumerates the result.
        /// </summary>
        public static IEnumerable<BackupType> ToDesktopData(this IEnumerable<DbSqlBackupType> backupTypes)
        {
            foreach (var backupType in backupTypes)
            {
                yield return backupType.BackupType switch
                {
                    SqlBackupType.Full or SqlBackupType.FullCopy => BackupType.Full,
                    SqlBackupType.Diff => BackupType.Diff,
                    SqlBackupType.LogTran or(SqlBackupType.LogTranCopy) => BackupType.LogTran,
                    SqlBackupType.Folder => BackupType.File,
                    SqlBackupType.Incremental => BackupType.Inc,
                    _ => default(BackupType)
                };
            }
        }

        /// <summary>
        /// Rebuilds a notification channel for the client from its stored serialized settings
        /// string. A null record returns null. The stored type is compared against the client enum
        /// values cast to the service enum, so the two NotificationChannelType enums must keep
        /// matching numbers.
        /// </summary>
        public static BaseNotificationChannelInfo ToDesktopData(this NotificationChannelDataInfo value)
        {
            
            if (value == null)
            {
                return null;
            }

            BaseNotificationChannelInfo notificationChannelInfo;
            var type = value.NotificationType;
            // One serializer is created per call. The using declaration disposes it when the
            // method returns, including when the default case throws.
            using var serializer = new global::DorneDex.Destination.Provider.Data.XDataSerializer(true);
            switch (type)
            {
                case (global::Net.Tortevik.DorneDex.Log.Notification.NotificationChannelType)global::PRINORA.Channel.Contract.DataContract.Notification.NotificationChannelType.Discord:
                    // The Discord case reads WebhookUrl from the loaded settings directly. The
                    // Slack, Teams and custom webhook cases read through ?., so a null load there
                    // gives a channel object with null fields.
                    var discordSettings = serializer.Load<DiscordSettings>(value.NotificationSettings);
                    notificationChannelInfo = new DiscordNotificationChannelInfo
                    {
                        WebhookUrl = discordSettings.WebhookUrl
                    };
                    break;
                case (global::Net.Tortevik.DorneDex.Log.Notification.NotificationChannelType)global::PRINORA.Channel.Contract.DataContract.Notification.NotificationChannelType.Slack:
                    var slackSettings = serializer.Load<SlackSettings>(value.NotificationSettings);
                    notificationChannelInfo = new SlackNotificationChannelInfo
                    {
                        WebhookUrl = slackSettings?.WebhookUrl
                    };
                    break;
                case (global::Net.Tortevik.DorneDex.Log.Notification.NotificationChannelType)global::PRINORA.Channel.Contract.DataContract.Notification.NotificationChannelType.MsTeams:
                    var msTeamsSettings = serializer.Load<MsTeamsSettings>(value.NotificationSettings);
                    notificationChannelInfo = new MsTeamsNotificationChannelInfo
                    {
                        WebhookUrl = msTeamsSettings?.WebhookUrl
                    };
                    break;
                case (global::Net.Tortevik.DorneDex.Log.Notification.NotificationChannelType)global::PRINORA.Channel.Contract.DataContract.Notification.NotificationChannelType.CustomWebhook:
                    var customWebhookSettings = serializer.Load<CustomWebhookSettings>(value.NotificationSettings);
                    notificationChannelInfo = new CustomWebhookNotificationChannelInfo()
                    {
                        WebhookUrl = customWebhookSettings?.WebhookUrl,
                        ContentType = customWebhookSettings?.ContentType,
                        Body = customWebhookSettings?.Body
                    };
                    break;
                default:
                    // An unknown stored type throws instead of returning a partial object, and the
                    // message names this class.
                    throw new InvalidOperationException(
                        $"The notification channel type {type} is not supported. Class: \"{typeof(Convectors).FullName}\".");
            }

            // Id and name are set after the switch because every channel class shares them.
            notificationChannelInfo.NotificationChannelId = value.NotificationChannelId;
            notificationChannelInfo.Name = value.Name;
            return notificationChannelInfo;
        }

        /// <summary>
        /// Serializes a client channel into its stored form. Each concrete channel class writes
        /// only its own settings class, and the service type is chosen to match, so the converter
        /// above can load the same settings class back for that type.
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
                    // Any other channel class throws InvalidOperationException naming that class.
                    throw new InvalidOperationException($"The notification channel type {baseNotificationChannelInfo.GetType()} is not supported.");
            }

            // After the switch, the null-conditional reads fall back to an id of 0 and a null
            // name.
            return new NotificationChannelDataInfo
            {
                NotificationChannelId = baseNotificationChannelInfo?.NotificationChannelId ?? 0,
                NotificationType = type,
                Name = baseNotificationChannelInfo?.Name,
                NotificationSettings = notificationSettings
            };
        }

        /// <summary>
        /// Stores a job's notification choice as a serialized JobNotificationSettings string.
        /// Missing success or failure flags are read as false. Backup type bytes are cast to the
        /// SqlServerMeta BackupType and duplicates removed, so [1, 1, 2] is stored as two values.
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
        /// Restores a job's channel link for the client. The channel's name and type come from the
        /// separately loaded channel record, while the flags and backup types come from the job's
        /// serialized settings. Those settings must be present: a null or empty string throws
        /// InvalidOperationException rather than producing default flags.
        /// </summary>
        public static JobNotificationChannelInfo ToDesktopData(this JobNotificationChannelDataInfo value, NotificationChannelDataInfo notificationChannelDataInfo)
        {
            var notificationChannelInfo = new JobNotificationChannelInfo
            {
                NotificationChannelShortInfo = new NotificationChannelShortInfo
                {
                    Id = value.NotificationChannelId,
                    Name = notificationChannelDataInfo.Name,
                    NotificationChannelType = (global::PRINORA.Channel.Contract.DataContract.Notification.NotificationChannelType)notificationChannelDataInfo.NotificationType
                }
            };

            if (string.IsNullOrEmpty(value.JobNotificationSettings) == false)
            {
                var serializer = new global::DorneDex.Destination.Provider.Data.XDataSerializer(true);
                var jobNotificationSettings = serializer.Load<JobNotificationSettings>(value.JobNotificationSettings);
                notificationChannelInfo.IsSuccessEnabled = jobNotificationSettings.IsSuccessEnabled;
                notificationChannelInfo.IsFailureEnabled = jobNotificationSettings.IsFailureEnabled;
                // Backup types are cast back to the byte values the client uses, so they mirror
                // the cast done in ToJobNotificationSettingsString.
                notificationChannelInfo.BackupTypes = jobNotificationSettings?.BackupTypes.Select(x => (byte)x).ToArray() ?? Array.Empty<byte>();
            }
            else
            {
                throw new InvalidOperationException($"The JobNotificationSettings property is null or empty. Class: \"{typeof(Convectors).FullName}\".");
            }

            return notificationChannelInfo;
        }
        
        /// <summary>
        /// Converts the job's before and after scripts with the per-entry converter. A null Enabled
        /// counts as enabled, so scripts saved without the flag still run.
        /// </summary>
        public static global::PRINORA.Channel.Contract.DataContract.JobInfo.Scripts.ScriptsInfo ToDesktopData(
            this IJobScripts jobScripts)
        {
            return new global::PRINORA.Channel.Contract.DataContract.JobInfo.Scripts.ScriptsInfo()
            {
                IsEnabled = jobScripts.Enabled.GetValueOrDefault(true),
                After = jobScripts.ScriptsAfter.Select(i => i.ToDesktopData()).ToArray(),
                Before = jobScripts.ScriptsBefore.Select(i => i.ToDesktopData()).ToArray()
            };
        }

        /// <summary>
        /// Retention months and days are copied as they are, without range checks.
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
        /// Builds the service's concrete KeepInfo from the client's retention months and days; the
        /// converter above is its mirror.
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
        /// Copies the weekly, monthly and yearly retention switches and counts, plus the yearly
        /// anchor month, field by field. ToServiceData below is its exact mirror, so a field added
        /// here needs adding there too.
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
        /// Mirror of the converter above, building the service's concrete GfsKeepInfo.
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
        /// <summary>
        /// Sets each client flag when the collection holds at least one entry of that backup kind.
        /// ToBackupObject further down builds the opposite direction from these same five flags.
        /// </summary>
        public static BackupTypes ToDesktopData(this Collection<IBackupObjectType> collection)
        {
            return new BackupTypes
            {
                Full = collection.Any(type => type.BackupType == ObjectBackupType.FULL),
                Diff = collection.Any(type => type.BackupType == ObjectBackupType.DIFF),
                Tran = collection.Any(type => type.BackupType == ObjectBackupType.TRANSACTIONLOG),
                Folder = collection.Any(type => type.BackupType == ObjectBackupType.FOLDER),
                Inc = collection.Any(type => type.BackupType == ObjectBackupType.INC)
            };
        }

        /// <summary>
        /// Applies the settings common to every destination kind onto a service destination. Each
        /// ToJobDestinationService method below first sets its own fields and then calls this
        /// method.
        /// </summary>
        public static void AddBaseSettings(this JobDestinationInfoBase x, JobDestinationSettings y)
        {
            // Backup kinds, retention, incremental retention and retention by week, month and year
            // are converted by the helpers in this class. These are extension calls that read the
            // argument's fields, so a null settings part throws NullReferenceException.
            x.BackupTypes = y.BackupTypes.ToBackupObject();
            x.IncKeepInfo = y.IncKeepInfo.ToServiceData();
            x.KeepInfo = y.KeepInfo.ToServiceData();
            x.GfsKeepInfo = y.GfsKeepInfo.ToServiceData();
            x.JobDestinationType = y.JobDestinationType;
            // Ord is always reset to 0 here, whatever order the destination had before.
            x.Ord = 0;
            x.Path = y.Path;
            // Upload verification is always enabled. ErrorOnFileValidation only chooses whether a
            // failed check is reported with Error or with Warning severity.
            x.VerificationAfterUploading = y.ErrorOnFileValidation
                ? (IVerificationAction)new VerificationAction(true, Severity.Error)
                : new VerificationAction(true, Severity.Warning);
            x.UseCleanupScanMode = y.UseCleanupScanMode;
            x.SearchInSubfolders = y.SearchInSubfolders;
            x.IsUploadSpeedLimitEnabled = y.IsUploadSpeedLimitEnabled;
            // The maximum upload speed is cast to int when stored on the service destination.
            x.MaxUploadSpeedKilobytesPerSecond = (int)y.MaxUploadSpeedKilobytesPerSecond;
        }

        /// <summary>
        /// The Google Drive destination has no type-specific fields, so only the common settings
        /// are applied.
        /// </summary>
        public static DriveJobDestinationInfo ToJobDestinationService(
            this JobDestinationGoogleDriveInfo x)
        {
            var result = new DriveJobDestinationInfo();
            result.AddBaseSettings(x.JobDestinationSettings);
            return result;
        }

        /// <summary>
        /// The OneDrive destination, like Google Drive, gets only the common settings.
        /// </summary>
        public static OneDriveJobDestinationInfo ToJobDestinationService(
            this JobDestinationOneDriveInfo x)
        {
            var result = new OneDriveJobDestinationInfo();
            result.AddBaseSettings(x.JobDestinationSettings);
            return result;
        }

        /// <summary>
        /// The Box destination gets only the common settings.
        /// </summary>
        public static BoxJobDestinationInfo ToJobDestinationService(
            this JobDestinationBoxInfo x)
        {
            var result = new BoxJobDestinationInfo();
            result.AddBaseSettings(x.JobDestinationSettings);
            return result;
        }

        /// <summary>
        /// The OneDrive for Business destination gets only the common settings.
        /// </summary>
        public static OneDrive4BusinessJobDestinationInfo ToJobDestinationService(
            this JobDestinationOneDrive4BusinessInfo x)
        {
            var result = new OneDrive4BusinessJobDestinationInfo();
            result.AddBaseSettings(x.JobDestinationSettings);
            return result;
        }

        /// <summary>
        /// The concurrent upload count comes from the Amazon settings' parallel thread count, cast
        /// to a nullable byte before the common settings are applied.
        /// </summary>
        public static S3JobDestinationInfo ToJobDestinationService(
            this JobDestinationAmazonS3Info x)
        {
            var result = new S3JobDestinationInfo
            {
                MaxConcurrentUploads =
                    (byte?)x.AmazonSettingsInfo.MultipleParallelThread
            };
            result.AddBaseSettings(x.JobDestinationSettings);
            return result;
        }

        /// <summary>
        /// The S3-compatible destination copies its parallel thread count straight into
        /// MaxConcurrentUploads, without the cast used for Amazon.
        /// </summary>
        public static S3CompatibleJobDestinationInfo ToJobDestinationService(
            this JobDestinationS3CompatibleInfo x)
        {
            var result = new S3CompatibleJobDestinationInfo
            {
                MaxConcurrentUploads =
                    x.S3SettingsInfo.MultipleParallelThread
            };
            result.AddBaseSettings(x.JobDestinationSettings);
            return result;
        }

        /// <summary>
        /// The Dropbox destination gets only the common settings.
        /// </summary>
        public static DropboxJobDestinationInfo ToJobDestinationService(
            this JobDestinationDropboxInfo x)
        {
            var result = new DropboxJobDestinationInfo();
            result.AddBaseSettings(x.JobDestinationSettings);
            return result;
        }

        /// <summary>
        /// The Azure concurrent upload count is cast to byte.
        /// </summary>
        public static StorageJobDestinationInfo ToJobDestinationService(
            this JobDestinationAzureInfo x)
        {
            var result = new StorageJobDestinationInfo
                {MaxConcurrentUploads = (byte)x.AzureSettingsInfo.MaxConcurrentUploads};
            result.AddBaseSettings(x.JobDestinationSettings);
            return result;
        }

        /// <summary>
        /// The FTP keep-alive switch and interval are copied before the common settings.
        /// </summary>
        public static FtpJobDestinationInfo ToJobDestinationService(
            this JobDestinationFtpInfo x)
        {
            var result = new FtpJobDestinationInfo
            {
                KeepAliveDuringTransfer = x.FtpDestinationSettingsInfo.KeepAlive,
                KeepAliveDuringTransferInterval =
                    x.FtpDestinationSettingsInfo.Interval
            };
            result.AddBaseSettings(x.JobDestinationSettings);
            return result;
        }

        /// <summary>
        /// The folder destination gets only the common settings.
        /// </summary>
        public static FolderJobDestinationInfo ToJobDestinationService(
            this JobDestinationFolderInfo x)
        {
            var result = new FolderJobDestinationInfo();
            result.AddBaseSettings(x.JobDestinationSettings);
            return result;
        }

        /// <summary>
        /// The BackBlaze destination gets only the common settings.
        /// </summary>
        public static BackBlazeJobDestinationInfo ToJobDestinationService(
            this JobDestinationBackBlazeInfoDto x)
        {
            var result = new BackBlazeJobDestinationInfo();
            result.AddBaseSettings(x.JobDestinationSettings);
            return result;
        }

        /// <summary>
        /// The Yandex Disk destination gets only the common settings.
        /// </summary>
        public static YDJobDestinationInfo ToJobDestinationService(
            this JobDestinationYandexDiskInfoDto x)
        {
            var result = new YDJobDestinationInfo();
            result.AddBaseSettings(x.JobDestinationSettings);
            return result;
        }

        /// <summary>
        /// Builds the client's folder backup settings. Null backup type entries are skipped, each
        /// stored numeric type is cast to the client BackupType, and a null Enabled counts as
        /// enabled. Folder names and paths are copied as stored.
        /// </summary>
        public static FolderBackupInfo ToDesktopData(
            this IFolderBackupInfo folderBackupInfo)
        {
            return new FolderBackupInfo
            {
                ExcludeMask = folderBackupInfo.ExcludeMasks.ToArray(),
                IncludeMask = folderBackupInfo.IncludeMasks.ToArray(),
                FolderInfos = folderBackupInfo.Folders.Select(source => 
                    new FolderInfo
                    { Name = source.Name, Path = source.Path }).ToArray(),
                BackupTypes = folderBackupInfo.BackupTypes
                    .Where(type => type != null)
                    .Select(type => (BackupType)type.BackupType).ToArray(),
                Enabled = folderBackupInfo.Enabled.GetValueOrDefault(true)
            };
        }

        /// <summary>
        /// Produces the client's default backup options for a server type. It creates the service's
        /// default options object for that type and converts it with ToDesktopInfo, so the defaults
        /// shown to the user are those the service option classes start with. An unsupported server
        /// type throws ArgumentOutOfRangeException.
        /// </summary>
        public static BaseBackupOptionsInfo ToDefaultBackupOptionInfo(
            this Tortevik.SqlServerMeta.ServerType serverType)
        {
            IDatabaseBackupOptions databaseBackupOptions;
            switch (serverType)
            {
                case Tortevik.SqlServerMeta.ServerType.LocalSqlServer:
                    databaseBackupOptions = new DatabaseBackupOptions();
                    break;
                case Tortevik.SqlServerMeta.ServerType.RemoteSqlServer:
                    databaseBackupOptions = new ScriptingBackupOptions();
                    break;
                case Tortevik.SqlServerMeta.ServerType.AzureSqlServer:
                    databaseBackupOptions = new AzureBackupOptions();
                    break;
                case Tortevik.SqlServerMeta.ServerType.AmazonRdsSqlServer:
                    databaseBackupOptions = new AmazonRdsBackupOptions();
                    break;
                case Tortevik.SqlServerMeta.ServerType.MySqlServer:
                    databaseBackupOptions =
                        new Tortevik.NET.DorneDex.Job.MySql.impl.MySqlBackupOptions();
                    break;
                case Tortevik.SqlServerMeta.ServerType.PhpMyAdminServer:
                    databaseBackupOptions = new Tortevik.NET.DorneDex.Job.PhpMySql.Impl
                        .PhpMyAdminBackupOptions();
                    break;
                case Tortevik.SqlServerMeta.ServerType.PostgreSql:
                    databaseBackupOptions = new PostgreSqlBackupOptions();
                    break;
                case Tortevik.SqlServerMeta.ServerType.LocalPostgreSql:
                    databaseBackupOptions = new LocalPostgreSqlBackupOptions();
                    break;
                default:
                    throw new ArgumentOutOfRangeException("serverType", serverType,
                        string.Format("Server type is not supported. Class: {0}",
                            typeof(Convectors)));
            }

            return databaseBackupOptions.ToDesktopInfo();
        }

        /// <summary>
        /// Converts service backup options to the matching client options class. Cases are tried
        /// from top to bottom, so their order decides which case an object reaches. The conditions
        /// argument is read only for local SQL Server options.
        /// </summary>
        public static BaseBackupOptionsInfo ToDesktopInfo(
            this IDatabaseBackupOptions databaseBackupOptions,
            IDatabaseBackupConditions databaseBackupConditions = null)
        {
            BaseBackupOptionsInfo result;
            switch (databaseBackupOptions)
            {
                case DatabaseBackupOptions databaseBackupOptions1:
                    var localConditions = databaseBackupConditions as DatabaseBackupConditions;
                    // Offline databases count as ignored only when the conditions are the concrete
                    // DatabaseBackupConditions and their state list contains Offline. Null
                    // conditions, or another conditions class, give false.
                    bool ignoreDatabases = databaseBackupConditions is DatabaseBackupConditions
                                           && localConditions.DatabaseStateBackupAction.DatabaseStates
                                               .Any(x => x == DatabaseState.Offline);
                    result = new LocalSqlBackupOptionsInfo
                    {
                        CopyOnly = databaseBackupOptions1.CopyOnly.GetValueOrDefault(),
                        EnableCheckSum = databaseBackupOptions1.EnableCheckSum,
                        VerifyAfterBackup = databaseBackupOptions1.VerifyAfterBackup,
                        IgnoreOfflineDatabases = ignoreDatabases,
                        CompressionInfo = databaseBackupOptions1.NativeBackupCompression,
                        BrokenChainBehavior = databaseBackupOptions1.BrokenChainBehavior,
                        BlockSize = databaseBackupOptions1.BlockSize,
                        MaxTransferSize = databaseBackupOptions1.MaxTransferSize,
                        EnableBufferCount = databaseBackupOptions1.EnableBufferCount,
                        BufferCount = databaseBackupOptions1.BufferCount
                    };
                    break;
                // The guard keeps Azure and Amazon RDS option objects out of this case, so they
                // reach their own cases below.
                case ScriptingBackupOptions scriptingBackupOptions when !(scriptingBackupOptions is AzureBackupOptions) && !(scriptingBackupOptions is AmazonRdsBackupOptions):
                    result = new RemoteSqlBackupOptionsInfo
                    {
                        ScriptUserDefinedTypes =
                            scriptingBackupOptions.ScriptUserDefinedTypes,
                        ScriptSchemas = scriptingBackupOptions.ScriptSchemas,
                        ScriptData = scriptingBackupOptions.ScriptData,
                        ScriptAssemblies = scriptingBackupOptions.ScriptAssemblies,
                        ScriptDatabaseHeader =
                            scriptingBackupOptions.ScriptDatabaseHeader,
                        ScriptTriggers = scriptingBackupOptions.ScriptTriggers,
                        ScriptViews = scriptingBackupOptions.ScriptViews,
                        ScriptTables = scriptingBackupOptions.ScriptTabes,
                        ScriptIndexes = scriptingBackupOptions.ScriptIndexes,
                        ScriptRolesAndUsers =
                            scriptingBackupOptions.ScriptRolesAndUsers,
                        ScriptUserDefinedAggregates =
                            scriptingBackupOptions.ScriptUserDefinedAggregates,
                        ScriptUserDefinedFunctionsAndProcedures =
                            scriptingBackupOptions
                                .ScriptUserDefinedFunctionsAndProcedures,
                        ScriptCertificates = scriptingBackupOptions.ScriptCertificates,
                        ScriptCheckConstraints =
                            scriptingBackupOptions.ScriptCheckConstraints,
                        ScriptFullTextCatalogs =
                            scriptingBackupOptions.ScriptFullTextCatalogs,
                        ScriptPermissions = scriptingBackupOptions.ScriptPermissions,
                        ScriptXmlSchemaCollections =
                            scriptingBackupOptions.ScriptXmlSchemeCollection,
                        TargetVersion = scriptingBackupOptions.TargetVersion,
                        TargetEngineType = scriptingBackupOptions.TargetEngineType,
                        IncludeIfNotExists =
                            scriptingBackupOptions.IncludeIfNotExists,
                        ContinueScriptingOnError =
                            scriptingBackupOptions.ContinueScriptingOnError,
                        CreateSnapshot =
                            scriptingBackupOptions.CreateSnapshot
                    };
                    break;
                case AzureBackupOptions azureBackupOptions:
                    result = new AzureSqlBackupOptionsInfo
                    {
                        CreateSnapshot = azureBackupOptions.CreateSnapshot,
                        MakeReadOnly = azureBackupOptions.MakeReadonly
                    };
                    break;
                case AmazonRdsBackupOptions amazonRdsBackupOptions:
                    result = new AmazonRdsSqlBackupOptionsInfo
                    {
                        MakeReadOnly = amazonRdsBackupOptions.MakeReadonly
                    };
                    break;
                // The phpMyAdmin server compression setting is reduced to a flag: anything other
                // than None reads as true. ToServiceData turns true back into Gzipped.
                case Tortevik.NET.DorneDex.Job.PhpMySql.Impl.PhpMyAdminBackupOptions
                    phpMyAdminBackupOptions:
                    result = new PhpMyAdminBackupOptionsInfo
                    {
                        SqlCompatibility = phpMyAdminBackupOptions.SqlCompatibility,
                        CharSet = phpMyAdminBackupOptions.CharSet,
                        SqlHeaderComment = phpMyAdminBackupOptions.SqlHeaderComment,
                        SqlIncludeComments = phpMyAdminBackupOptions.SqlIncludeComments,
                        SqlAutoIncrement = phpMyAdminBackupOptions.SqlAutoIncrement,
                        SqlBackQuotes = phpMyAdminBackupOptions.SqlBackQuotes,
                        SqlColumns = phpMyAdminBackupOptions.SqlColumns,
                        SqlData = phpMyAdminBackupOptions.SqlData,
                        SqlDates = phpMyAdminBackupOptions.SqlDates,
                        SqlDelayed = phpMyAdminBackupOptions.SqlDelayed,
                        SqlDisableFk = phpMyAdminBackupOptions.SqlDisableFk,
                        SqlDropDatabase = phpMyAdminBackupOptions.SqlDropDatabase,
                        SqlDropTable = phpMyAdminBackupOptions.SqlDropTable,
                        SqlExtended = phpMyAdminBackupOptions.SqlExtended,
                        SqlHexForBlob = phpMyAdminBackupOptions.SqlHexForBlob,
                        SqlIfNotExists = phpMyAdminBackupOptions.SqlIfNotExists,
                        SqlIgnore = phpMyAdminBackupOptions.SqlIgnore,
                        SqlMaxQuerySize = phpMyAdminBackupOptions.SqlMaxQuerySize,
                        SqlProcedureFunction =
                            phpMyAdminBackupOptions.SqlProcedureFunction,
                        SqlStructure = phpMyAdminBackupOptions.SqlStructure,
                        SqlUseTransaction = phpMyAdminBackupOptions.SqlUseTransaction,
                        SqlType = phpMyAdminBackupOptions.SqlType,
                        ServerCompression = phpMyAdminBackupOptions.ServerCompression !=
                                            ServerCompression.None
                    };
                    break;
                // MySQL options are copied field by field. The names on the two sides differ in
                // case and spelling, such as SQLCompatibility and SqlIfNoExists, so follow the
                // assignments rather than the names when adding a field.
                case Tortevik.NET.DorneDex.Job.MySql.impl.MySqlBackupOptions mySqlBackupOptions:
                    result = new MySqlBackupOptionsInfo
                    {
                        SqlType = mySqlBackupOptions.SqlType,
                        SqlCompatibility = mySqlBackupOptions.SQLCompatibility,
                        SqlColumnStatistics = mySqlBackupOptions.SqlColumnStatistics,
                        SqlStructure = mySqlBackupOptions.SqlStructure,
                        SqlColumns = mySqlBackupOptions.SqlColumns,
                        SqlDelayed = mySqlBackupOptions.SqlDelayed,
                        SqlProcedureFunction = mySqlBackupOptions.SqlProcedureFunction,
                        SqlHexForBlob = mySqlBackupOptions.SqlHexForBlob,
                        SqlDisableFk = mySqlBackupOptions.SqlDisableFk,
                        SqlDropDatabase = mySqlBackupOptions.SqlDropDatabase,
                        SqlBackQuotes = mySqlBackupOptions.SqlBackQuotes,
                        SqlIgnore = mySqlBackupOptions.SqlIgnore,
                        SqlExtended = mySqlBackupOptions.SqlExtended,
                        SqlHeaderComment = mySqlBackupOptions.SQLHeaderComment,
                        MaxAllowedPacket = mySqlBackupOptions.MaxAllowedPacket,
                        SqlDropTable = mySqlBackupOptions.SqlDropTable,
                        SqlUseTransaction = mySqlBackupOptions.SqlUseTransaction,
                        NoCreateDatabaseStatement =
                            mySqlBackupOptions.NoCreateDatabaseStatement,
                        SqlIncludeComments = mySqlBackupOptions.SQLIncludeComments,
                        SqlIfNoExists =
                            mySqlBackupOptions.SqlIfNotExists,
                        LockTables = mySqlBackupOptions.LockTables,
                        SqlData = mySqlBackupOptions.SqlData,
                        ExtraCommandLineParameters =
                            mySqlBackupOptions.ExtraCommandLineParameters,
                        PasswordInEnv = mySqlBackupOptions.PasswordInEnv,
                        Events =  mySqlBackupOptions.Events
                    };
                    break;
                // The client's Data and Schema take the service's DataOnly and SchemaOnly, and the
                // file format is cast numerically, so both format enums must share their values.
                case PostgreSqlBackupOptions postgreSqlBackupOptions:
                    result = new PostgreSqlBackupOptionsInfo
                    {
                        Create = postgreSqlBackupOptions.Create,
                        Encoding = postgreSqlBackupOptions.Encoding,
                        Blobs = postgreSqlBackupOptions.Blobs,
                        Clean = postgreSqlBackupOptions.Clean,
                        Data = postgreSqlBackupOptions.DataOnly,
                        IfExists = postgreSqlBackupOptions.IfExists,
                        LockWaitTimeout = postgreSqlBackupOptions.LockWaitTimeout,
                        NoOwner = postgreSqlBackupOptions.NoOwner,
                        NoPrivileges = postgreSqlBackupOptions.NoPrivileges,
                        Oids = postgreSqlBackupOptions.Oids,
                        Schema = postgreSqlBackupOptions.SchemaOnly,
                        CustomArgument = postgreSqlBackupOptions.CustomArguments,
                        FileFormat = (global::PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption.PostgreSql.PostgreSqlFileFormat)postgreSqlBackupOptions.FileFormat
                    };
                    break;
                // Local PostgreSQL carries only its custom arguments.
                case LocalPostgreSqlBackupOptions localPostgreSqlBackupOptions:
                    result = new LocalPostgreSqlBackupOptionsInfo
                    {
                        CustomArguments = localPostgreSqlBackupOptions.CustomArguments
                    };
                    break;
                default:
                    // Unknown option types and null throw InvalidOperationException. The message
                    // includes the runtime type, which is empty for null.
                    throw new InvalidOperationException(string.Format(
                                                            "Backup options is not supported: {0}.",
                                                            databaseBackupOptions?.GetType())
                                                        + string.Format(" Class: {0}",
                                                            typeof(Convectors)));
            }

            return result;
        }

        /// <summary>
        /// Collects job-wide options: file name format, subfolder flag, local storage method and
        /// web log settings. PublishWebLog uses the job's own setting when present, then the
        /// license state's default for the web log feature, then false. The web log URI is always
        /// built for the job id.
        /// </summary>
        public static CommonBackupOptionsInfo
            ExtractCommonBackupOptions(this JobInfoBase jobInfo,
                ServiceContext serviceContext)
        {
            return new CommonBackupOptionsInfo
            {
                BackupFileFormat = jobInfo.OutputFileNameFormat,
                IsBackuptoSubFolder = jobInfo.IsBackupToSubFolders,
                LocalStorageMethod = (global::PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption.LocalStorageMethod)jobInfo.LocalStorageMethod,
                PublishWebLog = jobInfo.IsPublishWebLog ??
                                serviceContext.ServiceStates.PrinoraLicenseStateManager
                                    .StateObject?.WebLogFeature
                                    .IsActivyByDefault ?? false,
                WebLogUri = WebLogHandler
                    .GetWebLogEndPointForJob(serviceContext, jobInfo.Id)
                    .AbsoluteUri
            };
        }

        /// <summary>
        /// Only four client levels are accepted: NormalUltra to Highest, NormalFast to Lowest,
        /// Store to None and NormalNormal to Normal. Anything else throws
        /// InvalidEnumArgumentException, so a level the client offers must be listed here.
        /// </summary>
        public static Xceed.Compression.CompressionLevel ToServiceData(
            this global::PRINORA.Channel.Contract.DataContract.JobInfo.Compression.CompressionLevel
                compressionLevel)
        {
            switch (compressionLevel)
            {
                case global::PRINORA.Channel.Contract.DataContract.JobInfo.Compression.CompressionLevel.NormalUltra:
                    return Xceed.Compression.CompressionLevel.Highest;
                case global::PRINORA.Channel.Contract.DataContract.JobInfo.Compression.CompressionLevel.NormalFast:
                    return Xceed.Compression.CompressionLevel.Lowest;
                case global::PRINORA.Channel.Contract.DataContract.JobInfo.Compression.CompressionLevel.Store:
                    return Xceed.Compression.CompressionLevel.None;
                case global::PRINORA.Channel.Contract.DataContract.JobInfo.Compression.CompressionLevel.NormalNormal:
                    return Xceed.Compression.CompressionLevel.Normal;
                default:
                    throw new InvalidEnumArgumentException(string.Format(
                        "The compression level {0} is not supported.",
                        compressionLevel));
            }
        }

        /// <summary>
        /// Chooses the archive engine from the compression method. Zip by the product's own engine
        /// (and Deflate) goes to the internal engine; the standard zip, 7-Zip, the program and both
        /// LZMA variants go to 7-Zip. Any other method throws InvalidEnumArgumentException.
        /// </summary>
        public static ArchiveEngine ToArchiveEngine(this CompressionMethod compressionMethod)
        {
            ArchiveEngine result;
            switch (compressionMethod)
            {
                case CompressionMethod.Deflate:
                case CompressionMethod.Zip:
                case CompressionMethod.XceedZip:
                case CompressionMethod.Tortevik:
                    result = ArchiveEngine.EInternal;
                    break;
                case CompressionMethod.Lzma:
                case CompressionMethod.Lzma2:
                case CompressionMethod.StandardZip:
                case CompressionMethod.SevenZip:
                case CompressionMethod.Program:
                    result = ArchiveEngine.E7Zip;
                    break;
                default:
                    throw new InvalidEnumArgumentException(string.Format(
                        "The compression method {0} is not supported.", compressionMethod));
            }

            return result;
        }
        /// <summary>
        /// The to service archive method.
        /// </summary>
        /// <param name="archiveMethod">
        /// The archive method.
        /// </param>
        /// <returns>
        /// <see cref="ArchiveMethod"/>
        /// </returns>
        /// <exception cref="InvalidEnumArgumentException"></exception>
        public static ArchiveMethod ToServiceArchiveMethod(this CompressionMethod archiveMethod)
        {
            switch (archiveMethod)
            {
                // The zip methods map to the same archive method; the engine that tells them
                // apart is chosen separately by ToArchiveEngine.
                case CompressionMethod.Zip:
                case CompressionMethod.XceedZip:
                case CompressionMethod.Tortevik:
                case CompressionMethod.StandardZip:
                case CompressionMethod.Deflate:
                    return ArchiveMethod.MZip;
                case CompressionMethod.SevenZip:
                case CompressionMethod.Program:
                case CompressionMethod.Lzma:
                case CompressionMethod.Lzma2:
                    return ArchiveMethod.M7Zip;
            }

            // Methods not listed fall out of the switch and throw InvalidEnumArgumentException.
            throw new InvalidEnumArgumentException(string.Format("The compression method {0} is not supported", archiveMethod));
        }

        /// <summary>
        /// The to service data.
        /// </summary>
        /// <param name="compressionPriority">
        /// The compression priority.
        /// </param>
        /// <returns>
        /// <see cref="global::Net.Tortevik.DorneDex.Job.Business.Common.Archive.CompressionPriority"/>
        /// </returns>
        /// <exception cref="InvalidOperationException"></exception>
        public static global::Net.Tortevik.DorneDex.Job.Business.Common.Archive.CompressionPriority ToServiceData(this CompressionPriority compressionPriority)
        {
            // Several client priorities share a service value. Ultra and High both give High;
            // VeryHigh, RealTime and AboveNormal give AboveNormal; Low and BelowNormal give
            // BelowNormal. Read back through the converter near the top, Ultra returns as High and
            // AboveNormal returns as RealTime.
            switch (compressionPriority)
            {
                case CompressionPriority.Ultra:
                    return global::Net.Tortevik.DorneDex.Job.Business.Common.Archive.CompressionPriority.High;
                case CompressionPriority.VeryHigh:
                    return global::Net.Tortevik.DorneDex.Job.Business.Common.Archive.CompressionPriority.AboveNormal;
                case CompressionPriority.High:
                    return global::Net.Tortevik.DorneDex.Job.Business.Common.Archive.CompressionPriority.High;
                case CompressionPriority.Normal:
                    return global::Net.Tortevik.DorneDex.Job.Business.Common.Archive.CompressionPriority.Normal;
                case CompressionPriority.Low:
                case CompressionPriority.BelowNormal:
                    return global::Net.Tortevik.DorneDex.Job.Business.Common.Archive.CompressionPriority.BelowNormal;
                case CompressionPriority.Idle:
                    return global::Net.Tortevik.DorneDex.Job.Business.Common.Archive.CompressionPriority.Idle;
                case CompressionPriority.RealTime:
                case CompressionPriority.AboveNormal:
                    return global::Net.Tortevik.DorneDex.Job.Business.Common.Archive.CompressionPriority.AboveNormal;
            }

            throw new InvalidOperationException(string.Format("The compression priority {0} is not suppoted.", compressionPriority));
        }

        /// <summary>
        /// The to service data.
        /// </summary>
        /// <param name="encryptionMethod">
        /// The encryption method.
        /// </param>
        /// <returns>
        /// <see cref="Xceed.Zip.EncryptionMethod"/>
        /// </returns>
        /// <exception cref="InvalidOperationException"></exception>
        public static Xceed.Zip.EncryptionMethod ToServiceData(this EncryptionMethod encryptionMethod)
        {
            // Any other value throws, even when encryption is disabled, because the method is
            // converted unconditionally during compression mapping.
            switch (encryptionMethod)
            {
                case EncryptionMethod.StandardZip:
                    return Xceed.Zip.EncryptionMethod.Compatible;
                case EncryptionMethod.Aes:
                    return Xceed.Zip.EncryptionMethod.WinZipAes;
                case EncryptionMethod.Aes128:
                    return Xceed.Zip.EncryptionMethod.AES128;
                case EncryptionMethod.Aes256:
                    return Xceed.Zip.EncryptionMethod.AES256;
                default:
                    throw new InvalidOperationException(string.Format("The encryption method {0} is not supported.", encryptionMethod));
            }
        }

        /// <summary>
        /// The to service data.
        /// </summary>
        /// <param name="compressionInfo">
        /// The compression info.
        /// </param>
        /// <returns>
        /// <see cref="Tortevik.NET.DorneDex.Job.Sql.Impl.CompressionInfo"/>
        /// </returns>
        public static Tortevik.NET.DorneDex.Job.Sql.Impl.CompressionInfo ToServiceData(this Compression.CompressionInfo compressionInfo)
        {
            // Method and engine are both derived from CompressionMethod. StandardZip gives MZip
            // with E7Zip, which the reverse converter reads as StandardZip again. Zip, XceedZip
            // and Deflate give MZip with EInternal and read back as Tortevik. SevenZip, Lzma and
            // Lzma2 give M7Zip and read back as Program.
            var options = new Tortevik.NET.DorneDex.Job.Sql.Impl.CompressionInfo
            {
                Password = compressionInfo.Password,

                CompressionLevel = compressionInfo.CompressionLevel.ToServiceData(),
                Method = compressionInfo.CompressionMethod.ToServiceArchiveMethod(),
                Engine = compressionInfo.CompressionMethod.ToArchiveEngine(),
                Priority = compressionInfo.CompressionPriority.ToServiceData(),
                EncryptionMethod = compressionInfo.EncryptionMethod.ToServiceData(),
                IsEncryptionEnabled = compressionInfo.IsEncryptionEnabled,
                IsCompressionEnabled = compressionInfo.Enabled,
                CommandLineOptions = compressionInfo.CommandLine,
                MaxFileSize = compressionInfo.MaxFileSize
            };

            return options;
        }

        /// <summary>
        /// The to service data.
        /// </summary>
        /// <param name="databaseBackupInfo">
        /// The database backup info.
        /// </param>
        /// <param name="backupOptionsInfo">
        /// The backup options info.
        /// </param>
        /// <returns>
        /// <see cref="IDatabaseBackupInfo"/>
        /// </returns>
        /// <exception cref="InvalidOperationException">The backup options info is not register.</exception>
        public static IDatabaseBackupInfo ToServiceData(this DataBackupInfo databaseBackupInfo, BackupOption.BaseBackupOptionsInfo backupOptionsInfo)
        {
            // Setup shared by every case: copies the database names, the all-non-system flag and
            // the exclusion list, then returns the same object. ExcludeDatabases is split on
            // commas with no trimming, so "a,b" gives ["a", "b"], and null or an empty string
            // gives an array holding one empty string.
            Func <IDatabaseBackupInfo, IDatabaseBackupInfo> initDatabaseBackupInfo = info =>
            {
                info.Databases = databaseBackupInfo.DataBases.Select(info0 => info0.Name).ToArray();
                info.AllNonSystemDatabases = databaseBackupInfo.AllNonSystemDatabases;
                info.ExcludeDatabases = (databaseBackupInfo.ExcludeDatabases ?? string.Empty).Split(',');
                return info;
            };

            // The concrete service info class depends on the options type. All SQL Server kinds
            // use DatabaseBackupInfo, while MySQL, phpMyAdmin and the two PostgreSQL kinds each
            // use their own info class.
            switch (backupOptionsInfo)
            {
                case Sql.LocalSqlBackupOptionsInfo backupOptions:
                {
                    var sqlInfo = initDatabaseBackupInfo(new DatabaseBackupInfo());
                    // A BufferCount of 0 or below is stored as 50; positive values pass through
                    // unchanged.
                    sqlInfo.BackupOptions = new DatabaseBackupOptions
                        {
                            CopyOnly = backupOptions.CopyOnly,
                            VerifyAfterBackup = backupOptions.VerifyAfterBackup,
                            EnableCheckSum = backupOptions.EnableCheckSum,
                            NativeBackupCompression = backupOptions.CompressionInfo,
                            BrokenChainBehavior = backupOptions.BrokenChainBehavior,
                            BlockSize = backupOptions.BlockSize,
                            MaxTransferSize = backupOptions.MaxTransferSize,
                            EnableBufferCount = backupOptions.EnableBufferCount,
                            BufferCount = backupOptions.BufferCount > 0 ? backupOptions.BufferCount : 50 //// Set default value
                        };

                    // Ignoring offline databases is stored as a database state filter whose backup
                    // command is SkipWarning, with recovery-model problems also skipped with a
                    // warning. Otherwise only the recovery-model command is set, to Backup.
                    if (backupOptions.IgnoreOfflineDatabases)
                    {
                        sqlInfo.DatabaseBackupConditions = new DatabaseBackupConditions
                        {
                            DatabaseStateBackupAction = new DatabaseStateBackupAction
                                {
                                    DatabaseStates =
                                        new ObservableCollection<DatabaseState>(
                                            new List<DatabaseState>
                                                {
                                                    DatabaseState.Online, DatabaseState.Emergency, DatabaseState.Copying, DatabaseState.Emergency, DatabaseState.Emergency, DatabaseState.Restoring, DatabaseState.Restoring
                                                }),
                                    BackupCommand = ObjectBackupCommand.SkipWarning
                                },
                            RecoveryModelNotSupportedBackupCommand = ObjectBackupCommand.SkipWarning
                        };
                    }
                    else
                    {
                        sqlInfo.DatabaseBackupConditions = new DatabaseBackupConditions
                        {
                            RecoveryModelNotSupportedBackupCommand = ObjectBackupCommand.Backup
                        };
                    }

                    return sqlInfo;
                }

                case BackupOption.Sql.RemoteSqlBackupOptionsInfo backupOptions:
                {
                    var sqlInfo = initDatabaseBackupInfo(new DatabaseBackupInfo());
                    // The remote options always set VerifyAfterBackup to true and ScriptingType to
                    // ByScripter, whatever the client sent.
                    sqlInfo.BackupOptions = new ScriptingBackupOptions
                        {
                            VerifyAfterBackup = true,
                            ScriptAssemblies = backupOptions.ScriptAssemblies,
                            ScriptData = backupOptions.ScriptData,
                            ScriptDatabaseHeader = backupOptions.ScriptDatabaseHeader,
                            ScriptIndexes = backupOptions.ScriptIndexes,
                            ScriptRolesAndUsers = backupOptions.ScriptRolesAndUsers,
                            ScriptSchemas = backupOptions.ScriptSchemas,
                            ScriptTabes = backupOptions.ScriptTables,
                            ScriptTriggers = backupOptions.ScriptTriggers,
                            ScriptUserDefinedAggregates = backupOptions.ScriptUserDefinedAggregates,
                            ScriptUserDefinedFunctionsAndProcedures = backupOptions.ScriptUserDefinedFunctionsAndProcedures,
                            ScriptUserDefinedTypes = backupOptions.ScriptUserDefinedTypes,
                            ScriptViews = backupOptions.ScriptViews,
                            ScriptCertificates = backupOptions.ScriptCertificates,
                            ScriptCheckConstraints = backupOptions.ScriptCheckConstraints,
                            ScriptPermissions = backupOptions.ScriptPermissions,
                            ScriptFullTextCatalogs = backupOptions.ScriptFullTextCatalogs,
                            ScriptXmlSchemeCollection = backupOptions.ScriptXmlSchemaCollections,
                            ScriptingType = ScriptingType.ByScripter,
                            IncludeIfNotExists = backupOptions.IncludeIfNotExists,
                            ContinueScriptingOnError = backupOptions.ContinueScriptingOnError,
                            TargetVersion = backupOptions.TargetVersion,
                            TargetEngineType = backupOptions.TargetEngineType, 
                            CreateSnapshot = backupOptions.CreateSnapshot
                        };

                    return sqlInfo;
                }

                case BackupOption.Sql.AzureSqlBackupOptionsInfo backupOptions:
                {
                    var sqlInfo = initDatabaseBackupInfo(new DatabaseBackupInfo());
                    // Azure SQL carries only the read-only and snapshot switches.
                    sqlInfo.BackupOptions = new AzureBackupOptions { MakeReadonly = backupOptions.MakeReadOnly, CreateSnapshot = backupOptions.CreateSnapshot };
                    return sqlInfo;
                }

                case BackupOption.Sql.AmazonRdsSqlBackupOptionsInfo backupOptions:
                {
                    var sqlInfo = initDatabaseBackupInfo(new DatabaseBackupInfo());
                    // Amazon RDS carries only the read-only switch.
                    sqlInfo.BackupOptions = new AmazonRdsBackupOptions { MakeReadonly = backupOptions.MakeReadOnly };
                    return sqlInfo;
                }

                case MySql.MySqlBackupOptionsInfo backupOptions:
                {
                    var sqlInfo = initDatabaseBackupInfo(new MySqlDatabaseBackupInfo());
                    // SqlCompatibility is cast numerically into the export options enum, as in the
                    // phpMyAdmin case, so both compatibility enums must share their values.
                    sqlInfo.BackupOptions = new MySqlBackupOptions
                    {
                        SqlColumnStatistics = backupOptions.SqlColumnStatistics,
                        ExtraCommandLineParameters = backupOptions.ExtraCommandLineParameters,
                        LockTables = backupOptions.LockTables,
                        SqlType = backupOptions.SqlType,
                        SqlDropDatabase = backupOptions.SqlDropDatabase,
                        SqlExtended = backupOptions.SqlExtended,
                        SqlStructure = backupOptions.SqlStructure,
                        SqlDelayed = backupOptions.SqlDelayed,
                        SqlProcedureFunction = backupOptions.SqlProcedureFunction,
                        SqlHexForBlob = backupOptions.SqlHexForBlob,
                        SqlData = backupOptions.SqlData,
                        SQLHeaderComment = backupOptions.SqlHeaderComment,
                        SqlDisableFk = backupOptions.SqlDisableFk,
                        SqlColumns = backupOptions.SqlColumns,
                        SQLIncludeComments = backupOptions.SqlIncludeComments,
                        SqlUseTransaction = backupOptions.SqlUseTransaction,
                        SqlBackQuotes = backupOptions.SqlBackQuotes,
                        SqlIfNotExists = backupOptions.SqlIfNoExists,
                        SqlIgnore = backupOptions.SqlIgnore,
                        SqlDropTable = backupOptions.SqlDropTable,
                        SQLCompatibility = (ExportOptions.SqlCompatibility)backupOptions.SqlCompatibility,
                        MaxAllowedPacket = backupOptions.MaxAllowedPacket,
                        NoCreateDatabaseStatement = backupOptions.NoCreateDatabaseStatement,
                        PasswordInEnv = backupOptions.PasswordInEnv,
                        Events = backupOptions.Events
                    };

                    return sqlInfo;
                }

                case PhpMyAdminBackupOptionsInfo backupOptions:
                {
                    var sqlInfo = initDatabaseBackupInfo(new PhpMyAdminDatabaseBackupInfo());
                    // The client's ServerCompression flag becomes Gzipped when true and None when
                    // false.
                    sqlInfo.BackupOptions = new PhpMyAdminBackupOptions
                    {
                        SqlIgnore = backupOptions.SqlIgnore,
                        SqlAutoIncrement = backupOptions.SqlAutoIncrement,
                        SqlExtended = backupOptions.SqlExtended,
                        SqlDates = backupOptions.SqlDates,
                        SqlStructure = backupOptions.SqlStructure,
                        SqlDropTable = backupOptions.SqlDropTable,
                        CharSet = backupOptions.CharSet,
                        SqlDropDatabase = backupOptions.SqlDropDatabase,
                        SqlDelayed = backupOptions.SqlDelayed,
                        SqlProcedureFunction = backupOptions.SqlProcedureFunction,
                        SqlColumns = backupOptions.SqlColumns,
                        SqlHexForBlob = backupOptions.SqlHexForBlob,
                        SqlMaxQuerySize = backupOptions.SqlMaxQuerySize,
                        SqlCompatibility = (ExportOptions.SqlCompatibility)backupOptions.SqlCompatibility,
                        SqlHeaderComment = backupOptions.SqlHeaderComment,
                        SqlDisableFk = backupOptions.SqlDisableFk,
                        SqlIncludeComments = backupOptions.SqlIncludeComments,
                        SqlUseTransaction = backupOptions.SqlUseTransaction,
                        SqlBackQuotes = backupOptions.SqlBackQuotes,
                        SqlIfNotExists = backupOptions.SqlIfNotExists,
                        SqlData = backupOptions.SqlData,
                        SqlType = backupOptions.SqlType,
                        ServerCompression = backupOptions.ServerCompression ? ServerCompression.Gzipped : ServerCompression.None
                    };

                    return sqlInfo;
                }

                case PostgreSqlBackupOptionsInfo backupOptions:
                {
                    var postgreSqlInfo = initDatabaseBackupInfo(new PostgreSqlDatabaseBackupInfo());
                    // FileFormat is cast numerically to the pg_dump format enum; the other
                    // PostgreSQL switches map one to one.
                    postgreSqlInfo.BackupOptions = new PostgreSqlBackupOptions
                    {
                        Encoding = backupOptions.Encoding,
                        Create = backupOptions.Create,
                        CustomArguments = backupOptions.CustomArgument,
                        Blobs = backupOptions.Blobs,
                        NoPrivileges = backupOptions.NoPrivileges,
                        DataOnly = backupOptions.Data,
                        SchemaOnly = backupOptions.Schema,
                        Oids = backupOptions.Oids,
                        LockWaitTimeout = backupOptions.LockWaitTimeout,
                        Clean = backupOptions.Clean,
                        NoOwner = backupOptions.NoOwner,
                        IfExists = backupOptions.IfExists,
                        FileFormat = (global::DorneDex.Job.PostgreSql.Business.PgDumpFileFormat)backupOptions.FileFormat
                    };

                    return postgreSqlInfo;
                }

                case PostgreSql.LocalPostgreSqlBackupOptionsInfo backupOptions:
                {
                    var postgreSqlInfo = initDatabaseBackupInfo(new LocalPostgreSqlDatabaseBackupInfo());
                    postgreSqlInfo.BackupOptions = new LocalPostgreSqlBackupOptions
                    {
                        CustomArguments = backupOptions.CustomArguments
                    };

                    return postgreSqlInfo;
                }

                default:
                    // Any other options class, or null, throws; the message shows the runtime
                    // type.
                    throw new InvalidOperationException(
                        $"Backup options info is not supported: {backupOptionsInfo?.GetType()}." +
                        $" Class: {typeof(Convectors)}.");
            }
        }

        /// <summary>
        /// The to service data.
        /// </summary>
        /// <param name="emailInfo">
        /// The email info.
        /// </param>
        /// <returns>
        /// <see cref="global::Net.Tortevik.DorneDex.Job.Business.Common.Email.EmailInfo"/>
        /// </returns>
        public static global::Net.Tortevik.DorneDex.Job.Business.Common.Email.EmailInfo ToServiceData(this Email.EmailInfo emailInfo)
        {
            // Builds the service email settings. When the client sends no failure backup types,
            // failures are reported for every JobBackupType value. When it sends some,
            // ToSqlBackupType converts only the flagged kinds.
            var serviceData = new global::Net.Tortevik.DorneDex.Job.Business.Common.Email.EmailInfo
            {
                Enabled = emailInfo.Enabled,
                SuccessMail = new SmtpInfo
                {
                    AddressTo = emailInfo.Success
                },

                FailureMail = new SmtpInfo
                {
                    AddressTo = emailInfo.Failure
                },
                
                FailureBackupTypes = emailInfo.BackupTypes?.ToSqlBackupType() ?? new ObservableCollection<IDbBackupType>(Enum.GetValues(typeof(JobBackupType)).Cast<JobBackupType>().Select(p => new DbSqlBackupType(p))),
                JobRunsTooLongAlertSettings = emailInfo.JobRunsTooLongAlert?.ToServiceData()
            };

            // Success types are expanded by the private converter below, so Full adds Full and
            // FullCopy and LogTran adds LogTran and LogTranCopy. Without a client list the service
            // default stays.
            if (emailInfo.SuccessBackupTypes != null)
            {
                serviceData.SuccessBackupTypes = new ObservableCollection<IDbBackupType>(emailInfo.SuccessBackupTypes.ToServiceData());
            }

            var emailSettings = emailInfo.EmailAdvancedSettingsInfo;
            // Advanced SMTP settings are copied only when present; otherwise EmailAdvancedSetting
            // keeps its default in the service class.
            if (emailSettings != null)
            {
                serviceData.EmailAdvancedSetting = new EmailAdvancedSettings
                {
                    Password = emailSettings.Password,
                    UserName = emailSettings.UserName,
                    EnableSsl = emailSettings.EnableSsl,
                    FromEmail = emailSettings.FromEmail,
                    PortMailServer = emailSettings.PortMailServer,
                    SmtpMailServer = emailSettings.SmtpMailServer,
                    IsActiveAuth = emailSettings.IsActiveAuth,
                    EmailType = (global::Net.Tortevik.DorneDex.Job.Business.Common.Email.EmailType)emailSettings.EmailType
                };
            }

            return serviceData;
        }

        /// <summary>
        /// The to services data.
        /// </summary>
        /// <param name="value">
        /// The value.
        /// </param>
        /// <returns>
        /// <see cref="IJobRunsTooLongAlertSettings"/>
        /// </returns>
        public static IJobRunsTooLongAlertSettings ToServiceData(this Email.JobRunsTooLongAlertInfo value)
        {
            // Copies the long-run alert switch and its timeout into the service settings.
            return new JobRunsTooLongAlertSettings
                       {
                           Enabled = value.IsEnabled,
                           Timeout = value.Timeout
                       };
        }

        /// <summary>
        /// The to service data.
        /// </summary>
        /// <param name="backupTypes">
        /// The backup types.
        /// </param>
        /// <returns>
        /// <see cref="IEnumerable{T}"/>
        /// </returns>
        private static IEnumerable<IDbBackupType> ToServiceData(this BackupType[] backupTypes)
        {
            // File and Unknown produce nothing, so [Full, File] yields only Full and FullCopy.
            foreach (var p in backupTypes)
            {
                switch (p)
                {
                    case BackupType.Full:
                        yield return new DbSqlBackupType(global::Net.Tortevik.DorneDex.Job.Business.Common.Job.SqlBackupType.Full);
                        yield return new DbSqlBackupType(global::Net.Tortevik.DorneDex.Job.Business.Common.Job.SqlBackupType.FullCopy);
                        break;
                    case BackupType.Diff:
                        yield return new DbSqlBackupType(global::Net.Tortevik.DorneDex.Job.Business.Common.Job.SqlBackupType.Diff);
                        break;
                    case BackupType.LogTran:
                        yield return new DbSqlBackupType(global::Net.Tortevik.DorneDex.Job.Business.Common.Job.SqlBackupType.LogTran);
                        yield return new DbSqlBackupType(global::Net.Tortevik.DorneDex.Job.Business.Common.Job.SqlBackupType.LogTranCopy);
                        break;
                    case BackupType.Inc:
                        yield return new DbSqlBackupType(global::Net.Tortevik.DorneDex.Job.Business.Common.Job.SqlBackupType.Incremental);
                        break;
                }
            }
        }

        /// <summary>
        /// The to sql backup type.
        /// </summary>
        /// <param name="backupItems">
        /// The backup items.
        /// </param>
        /// <returns>
        /// <see cref="ICollection{T}"/>
        /// </returns>
        public static ICollection<IDbBackupType> ToSqlBackupType(this BackupTypes backupItems)
        {
            // Kinds are added in the order Diff, Full, LogTran, Inc; the Folder flag has no effect
            // here.
            var failureBackupTypes = new List<IDbBackupType>();

            if (backupItems.Diff)
            {
                failureBackupTypes.Add(new DbSqlBackupType(JobBackupType.Diff));
            }

            if (backupItems.Full)
            {
                failureBackupTypes.Add(new DbSqlBackupType(JobBackupType.Full));
            }

            if (backupItems.Tran)
            {
                failureBackupTypes.Add(new DbSqlBackupType(JobBackupType.LogTran));
            }

            if (backupItems.Inc)
            {
                failureBackupTypes.Add(new DbSqlBackupType(JobBackupType.Inc));
            }

            return failureBackupTypes;
        }
        /// <summary>
        /// Builds the service destination's kind list in the order Full, Diff, Tran, Inc, Folder,
        /// storing each as its byte value. All flags false give an empty collection.
        /// </summary>
        public static Collection<IBackupObjectType> ToBackupObject(this global::PRINORA.Channel.Contract.DataContract.Destination.BackupTypes backupItems)
        {
            var items = new List<IBackupObjectType>();
            if (backupItems.Full)
                items.Add(new BackupObjectType { BackupType = (byte)global::Net.Tortevik.DorneDex.Job.Business.Common.Backup.BackupType.Full });
            if (backupItems.Diff)
                items.Add(new BackupObjectType { BackupType = (byte)global::Net.Tortevik.DorneDex.Job.Business.Common.Backup.BackupType.Diff });
            if (backupItems.Tran)
                items.Add(new BackupObjectType { BackupType = (byte)global::Net.Tortevik.DorneDex.Job.Business.Common.Backup.BackupType.Tran });
            if (backupItems.Inc)
                items.Add(new BackupObjectType { BackupType = (byte)global::Net.Tortevik.DorneDex.Job.Business.Common.Backup.BackupType.Inc });
            if (backupItems.Folder)
                items.Add(new BackupObjectType { BackupType = (byte)global::Net.Tortevik.DorneDex.Job.Business.Common.Backup.BackupType.Folder });
            return new Collection<IBackupObjectType>(items);
        }

        /// <summary>
        /// Null before or after lists leave that property of the new JobScripts unset. Each entry
        /// keeps its script text and order number.
        /// </summary>
        public static global::Net.Tortevik.DorneDex.Job.Core.Scripting.IJobScripts ToServiceData(this global::PRINORA.Channel.Contract.DataContract.JobInfo.Scripts.ScriptsInfo scriptsInfo)
        {
            var jobInfo = new global::Net.Tortevik.DorneDex.Job.Business.Common.JobScripting.JobScripts { Enabled = scriptsInfo.IsEnabled };

            if (scriptsInfo.After != null)
                jobInfo.ScriptsAfter = scriptsInfo.After.Select(info=> new global::Net.Tortevik.DorneDex.Job.Business.Common.JobScripting.ScriptEntry { Script = info.Script, Order = info.Order}).ToArray();

            if (scriptsInfo.Before != null)
                jobInfo.ScriptsBefore = scriptsInfo.Before.Select(info => new global::Net.Tortevik.DorneDex.Job.Business.Common.JobScripting.ScriptEntry { Script = info.Script, Order = info.Order }).ToArray();
            return jobInfo;
        }

        /// <summary>
        /// Folders with a null or empty path are dropped, and each kept folder's name is derived
        /// from its path, replacing any name the client sent. Backup types are cast to bytes.
        /// </summary>
        public static global::Net.Tortevik.DorneDex.Job.Business.Interface.IFolderBackupInfo ToServiceData(this global::PRINORA.Channel.Contract.DataContract.JobInfo.FolderBackup.FolderBackupInfo folderBackupInfo)
        {
            return new ServiceFolderBackupInfo
            {
                Folders = folderBackupInfo.FolderInfos.Where(info => !string.IsNullOrEmpty(info.Path))
                .Select(info => new ServiceFolderInfo { Name = GetFolderObjectName(info.Path), Path = info.Path }).ToArray(),
                ExcludeMasks = folderBackupInfo.ExcludeMask,
                IncludeMasks = folderBackupInfo.IncludeMask,
                BackupTypes = new ObservableCollection<IBackupObjectType>(folderBackupInfo.BackupTypes.Select(x =>
                    new BackupObjectType { BackupType = (byte)x})),
                Enabled = folderBackupInfo.Enabled,
            };
        }

        /// <summary>
        /// Returns the last path segment. For "D:\Data\Logs" GetFileName returns "Logs". For
        /// "D:\Data\Logs\" it returns an empty string, so the name is taken from DirectoryInfo
        /// instead, which also gives "Logs".
        /// </summary>
        static string GetFolderObjectName(string path)
        {
            var name = System.IO.Path.GetFileName(path);
            if (!string.IsNullOrEmpty(name))
                return name;
            return new System.IO.DirectoryInfo(path).Name;
        }

        /// <summary>
        /// Builds a service restore job from the client job. Missing parts get fixed defaults: web
        /// log publishing true, job type Restore, log shipping NoRecovery, notifications off with a
        /// 30-minute interval, and files not kept locally.
        /// </summary>
        public static global::Net.Tortevik.DorneDex.Job.Core.RestoreJob.RestoreJobInfo ToServiceData(this RestoreJobInfo jobInfo)
        {
            var result = new global::Net.Tortevik.DorneDex.Job.Core.RestoreJob.RestoreJobInfo
            {
                JobType = JobType.Restore,
                RestoreOperationType = jobInfo.RestoreOpperationType,
                RetoreJobInfos = jobInfo.RestoreItemInfos?.Select(info=> new Tortevik.NET.DorneDex.Job.Sql.Impl.Restore.RestoreJobItemInfo
                    {
                        DateTime = info.TimeStamp,
                        ObjectName = info.RestoreObjectName,
                        RenameTo = info.RenameTo,
                        IsUseRenaming = info.IsUseRenaming
                    }).ToList<global::Net.Tortevik.DorneDex.Job.Core.RestoreJob.IRestoreJobItemInfo>(),
                RestoreSingleInfo = new global::Net.Tortevik.DorneDex.Job.Core.RestoreJob.RestoreSingleInfo
                {
                    // A single-restore object is always created. With no client single info its
                    // fields are null and renaming is off.
                    ObjectName = jobInfo.RestoreJobSingleInfo?.ObjectName,
                    PathToFile = jobInfo.RestoreJobSingleInfo?.PathToFile,
                    IsUseRenaming = jobInfo.RestoreJobSingleInfo?.IsUseRenaming ?? false,
                    RenameTo = jobInfo.RestoreJobSingleInfo?.RenameTo
                },
                IsPublishWebLog = ((global::PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption.Common.CommonJobOptionsInfo)jobInfo.RestoreOptions)?.PublishWebLog ?? true,
                EmailInfo = ((BaseJobInfo)jobInfo).EmailInfo?.ToServiceData(),
                DecryptionInfo = jobInfo.DecryptionInfo?.ToService(),
                JobScripts = jobInfo.ScriptsInfo?.ToServiceData(),
                RestoreJobOptions = new global::Net.Tortevik.DorneDex.Job.Core.RestoreJob.RestoreJobOption.RestoreJobOptions()
                {
                    // The client value is cast to the service enum, and Restore is used when no
                    // options were sent.
                    RestoreJobType = (Tortevik.SqlServerMeta.Restore.RestoreJobType)(jobInfo.RestoreOptions?.RestoreJobType ?? Tortevik.SqlServerMeta.Restore.RestoreJobType.Restore),
                    RestoreJobLogShippingOptions = new global::Net.Tortevik.DorneDex.Job.Core.RestoreJob.RestoreJobOption.RestoreJobLogShippingOptionsInfo
                    {
                        LogShippingType = jobInfo.RestoreOptions?.RestoreJobLogShippingOptionsInfo?.LogShippingType  ?? Tortevik.SqlServerMeta.Restore.LogShippingType.NoRecovery,
                        NotifyMe = jobInfo.RestoreOptions?.RestoreJobLogShippingOptionsInfo?.NotifyMe ?? false,
                        NotifyMeInterval = jobInfo.RestoreOptions?.RestoreJobLogShippingOptionsInfo?.NotifyMeInterval ?? TimeSpan.FromMinutes(30)
                    },
                    RestoreJobScheduleOptions = new global::Net.Tortevik.DorneDex.Job.Core.RestoreJob.RestoreJobOption.RestoreJobScheduleOptionsInfo
                    {
                        KeepFilesLocal = jobInfo.RestoreOptions?.RestoreJobScheduleOptionsInfo?.KeepFilesLocal ?? false
                    }
                }
            };

            return result;
        }

        /// <summary>
        /// Creates the maintenance job class for the server type, and the four SQL Server kinds
        /// share JobInfo. Only scripts, email, job type and web log flag are copied. Null scripts
        /// or email make the extension calls throw.
        /// </summary>
        public static JobInfoBase ToServiceData(this global::PRINORA.Channel.Contract.DataContract.Maintenance.MaintenanceJobInfo jobInfo,Tortevik.SqlServerMeta.ServerType serverType)
        {
            JobInfoBase serviceMaintenanceJobInfo;

            switch (serverType)
            {
                case Tortevik.SqlServerMeta.ServerType.LocalSqlServer:
                case Tortevik.SqlServerMeta.ServerType.RemoteSqlServer:
                case Tortevik.SqlServerMeta.ServerType.AmazonRdsSqlServer:
                case Tortevik.SqlServerMeta.ServerType.AzureSqlServer:
                    serviceMaintenanceJobInfo = new JobInfo();
                    break;
                case Tortevik.SqlServerMeta.ServerType.PhpMyAdminServer:
                    serviceMaintenanceJobInfo = new PhpMyAdminJobInfo();
                    break;
                case Tortevik.SqlServerMeta.ServerType.MySqlServer:
                    serviceMaintenanceJobInfo = new MySqlJobInfo();
                    break;
                case Tortevik.SqlServerMeta.ServerType.PostgreSql:
                    serviceMaintenanceJobInfo = new PostgreSqlJobInfo();
                    break;
                case Tortevik.SqlServerMeta.ServerType.LocalPostgreSql:
                    serviceMaintenanceJobInfo = new LocalPostgreSqlJobInfo();
                    break;
                default:
                    throw new ArgumentOutOfRangeException("serverType", serverType, String.Format("Can't convert the maintenance job. Server type is not supported. Class: {0}.", typeof(Convectors)));
            }
            
            serviceMaintenanceJobInfo.JobScripts = jobInfo.ScriptsInfo.ToServiceData();
            serviceMaintenanceJobInfo.EmailInfo = ((BaseJobInfo)jobInfo).EmailInfo.ToServiceData();
            serviceMaintenanceJobInfo.JobType = JobType.Maintenance;
            serviceMaintenanceJobInfo.IsPublishWebLog = jobInfo.MaintenanceOption.PublishWebLog;
            return serviceMaintenanceJobInfo;
        }

        /// <summary>
        /// Creates the backup job class for the server type, using the same table as the
        /// maintenance converter. It then fills compression, scripts, email, database and folder
        /// settings, storage method and web log flag.
        /// </summary>
        public static JobInfoBase ToServiceData(this global::PRINORA.Channel.Contract.DataContract.JobInfo.BackupJobInfo jobInfo, Tortevik.SqlServerMeta.ServerType serverType)
        {
            JobInfoBase serviceJobInfo;

            switch (serverType)
            {
                case Tortevik.SqlServerMeta.ServerType.LocalSqlServer:
                case Tortevik.SqlServerMeta.ServerType.RemoteSqlServer:
                case Tortevik.SqlServerMeta.ServerType.AmazonRdsSqlServer:
                case Tortevik.SqlServerMeta.ServerType.AzureSqlServer:
                    serviceJobInfo = new JobInfo();
                    break;
                case Tortevik.SqlServerMeta.ServerType.PhpMyAdminServer:
                    serviceJobInfo = new PhpMyAdminJobInfo();
                    break;
                case Tortevik.SqlServerMeta.ServerType.MySqlServer:
                    serviceJobInfo = new MySqlJobInfo();
                    break;
                case Tortevik.SqlServerMeta.ServerType.PostgreSql:
                    serviceJobInfo = new PostgreSqlJobInfo();
                    break;
                case Tortevik.SqlServerMeta.ServerType.LocalPostgreSql:
                    serviceJobInfo = new LocalPostgreSqlJobInfo();
                    break;
                default:
                    throw new ArgumentOutOfRangeException("serverType", serverType, String.Format("Can't convert the backup job. Server type is not supported. Class: {0}.", typeof(Convectors)));
            }

            // Compression is built directly from the client object, with encryption fields read
            // through a cast to EncryptionInfo. That cast throws InvalidCastException if the
            // client's compression object is of another class.
            serviceJobInfo.CompressionInfo = new global::Net.Tortevik.DorneDex.Job.Business.Common.Job.CompressionInfo
            {
                CompressionLevel = jobInfo.CompressionInfo.CompressionLevel.ToServiceData(),
                Priority = jobInfo.CompressionInfo.CompressionPriority.ToServiceData(),
                EncryptionMethod = ((global::PRINORA.Channel.Contract.DataContract.JobInfo.Compression.EncryptionInfo)jobInfo.CompressionInfo).EncryptionMethod.ToServiceData(),
                Method =  ToServiceArchiveMethod(jobInfo.CompressionInfo.CompressionMethod),
                Engine = ToArchiveEngine(jobInfo.CompressionInfo.CompressionMethod),
                Password = ((global::PRINORA.Channel.Contract.DataContract.JobInfo.Compression.EncryptionInfo)jobInfo.CompressionInfo).Password,
                EncryptionStrength =((global::PRINORA.Channel.Contract.DataContract.JobInfo.Compression.EncryptionInfo)jobInfo.CompressionInfo).EncryptionStrength,
                IsEncryptionEnabled =((global::PRINORA.Channel.Contract.DataContract.JobInfo.Compression.EncryptionInfo)jobInfo.CompressionInfo).IsEncryptionEnabled,
                IsCompressionEnabled = jobInfo.CompressionInfo.Enabled,
                CommandLineOptions = jobInfo.CompressionInfo.CommandLine,
                MaxFileSize = jobInfo.CompressionInfo.MaxFileSize
            };

            serviceJobInfo.OutputFileNameFormat = jobInfo.CommonBackupOptionsInfo.BackupFileFormat;
            serviceJobInfo.JobScripts = jobInfo.ScriptsInfo.ToServiceData();
            serviceJobInfo.EmailInfo = ((BaseJobInfo)jobInfo).EmailInfo.ToServiceData();
            serviceJobInfo.DatabaseBackupInfo = jobInfo.DataBackupInfo.ToServiceData(jobInfo.BackupOptionsInfo);
            serviceJobInfo.FolderBackupInfo = jobInfo.FolderBackupInfo.ToServiceData();
            serviceJobInfo.LocalStorageMethod = (global::Net.Tortevik.DorneDex.Job.Business.Common.Job.LocalStorageMethod)jobInfo.CommonBackupOptionsInfo.LocalStorageMethod;
            serviceJobInfo.IsBackupToSubFolders = jobInfo.CommonBackupOptionsInfo.IsBackuptoSubFolder;
            // Web log publishing is stored only when the application has web logs enabled.
            // Otherwise null is written, and ExtractCommonBackupOptions later falls back to the
            // license default.
            serviceJobInfo.IsPublishWebLog = global::Net.Tortevik.PRINORA.Defs.Def.AboutApp.IsWebLogEnabled ? (bool?)((global::PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption.Common.CommonJobOptionsInfo)jobInfo.CommonBackupOptionsInfo).PublishWebLog : null;

            return serviceJobInfo;
        }
        
        /// <summary>
        /// Only the enabled flag and interval are passed to the service options; the schedule type
        /// is not.
        /// </summary>
        public static ScheduleBackupOptions ToServiceData(this global::PRINORA.Channel.Contract.DataContract.ScheduleInfo.BackupInfo backupInfo)
        {
            return new ScheduleBackupOptions(backupInfo.Enabled, backupInfo.Interval);
        }
        /// <summary>
        /// Creates one BusinessDay for each enabled flag, in the order yielded below.
        /// </summary>
        public static List<global::Net.Tortevik.DorneDex.Job.Business.Common.Scheduler.BusinessDay> ToServiceData(this global::PRINORA.Channel.Contract.DataContract.ScheduleInfo.BusinessDays businessDays)
        {
            return new List<global::Net.Tortevik.DorneDex.Job.Business.Common.Scheduler.BusinessDay>(businessDays.GetBusinessDays().Select(d => new global::Net.Tortevik.DorneDex.Job.Business.Common.Scheduler.BusinessDay(d)));
        }

        /// <summary>
        /// Yields the enabled days from Sunday through Saturday; all flags false yields nothing.
        /// </summary>
        static IEnumerable<global::Net.Tortevik.DorneDex.Job.Business.Common.Scheduler.DayOfWeek> GetBusinessDays(this global::PRINORA.Channel.Contract.DataContract.ScheduleInfo.BusinessDays businessDays)
        {
            if (businessDays.Sunday)
                yield return global::Net.Tortevik.DorneDex.Job.Business.Common.Scheduler.DayOfWeek.Sunday;
            if (businessDays.Monday)
                yield return global::Net.Tortevik.DorneDex.Job.Business.Common.Scheduler.DayOfWeek.Monday;
            if (businessDays.Tuesday)
                yield return global::Net.Tortevik.DorneDex.Job.Business.Common.Scheduler.DayOfWeek.Tuesday;
            if (businessDays.Wednesday)
                yield return global::Net.Tortevik.DorneDex.Job.Business.Common.Scheduler.DayOfWeek.Wednesday;
            if (businessDays.Thursday)
                yield return global::Net.Tortevik.DorneDex.Job.Business.Common.Scheduler.DayOfWeek.Thursday;
            if (businessDays.Friday)
                yield return global::Net.Tortevik.DorneDex.Job.Business.Common.Scheduler.DayOfWeek.Friday;
            if (businessDays.Saturday)
                yield return global::Net.Tortevik.DorneDex.Job.Business.Common.Scheduler.DayOfWeek.Saturday;
        }

        /// <summary>
        /// Converts the client's schedule to the service form. StartAt is stored in UTC. Null
        /// backup kinds or business days stay null, and missing month days leave that filter off.
        /// </summary>
        public static global::Net.Tortevik.DorneDex.Job.Business.Common.Scheduler.ScheduleInfo ToServiceData(this global::PRINORA.Channel.Contract.DataContract.ScheduleInfo.ScheduleInfo scheduleInfo)
        {
            var result = new global::Net.Tortevik.DorneDex.Job.Business.Common.Scheduler.ScheduleInfo
            {
                StartAt = scheduleInfo.StartAt.ToUniversalTime(),
                FullBackupOptions = scheduleInfo.FullBackup?.ToServiceData(),
                DiffBackupOptions = scheduleInfo.DiffBackup?.ToServiceData(),
                LogTranBackupOptions = scheduleInfo.LogTranBackup?.ToServiceData(),
                IncBackupOptions = scheduleInfo.IncBackup?.ToServiceData(),
                Enabled = scheduleInfo.Enabled,
                BusinessDays = scheduleInfo.BusinessDays?.ToServiceData(),
                MonthDaysEnabled = scheduleInfo.DaysOfMonth?.IsEnabled ?? false,
                MonthDays = scheduleInfo.DaysOfMonth?.Days,
                RunMissedBackup = scheduleInfo.RunMissedBackup
            };

            // Only hours, minutes and seconds of the client's start and end are kept; their dates
            // are ignored.
            if (scheduleInfo.AllowedDailyBusinessTime)
            {
                var timeStart = new global::Net.Tortevik.DorneDex.Job.Business.Common.Scheduler.Time(scheduleInfo.DailyBusinessTimeStart.Hour,
                    scheduleInfo.DailyBusinessTimeStart.Minute, scheduleInfo.DailyBusinessTimeStart.Second);
                var timeEnd = new global::Net.Tortevik.DorneDex.Job.Business.Common.Scheduler.Time(scheduleInfo.DailyBusinessTimeEnd.Hour,
                    scheduleInfo.DailyBusinessTimeEnd.Minute, scheduleInfo.DailyBusinessTimeEnd.Second);

                // A start later than the end means the window crosses midnight, so it is split in
                // two: 22:00 to 06:00 becomes 22:00–23:59:59 and 00:00:00–06:00. Equal times give
                // a single interval that starts and ends at the same moment.
                if (timeStart.CompareTo(timeEnd) > 0)
                {
                    result.DailyBulinessTime.Add(new global::Net.Tortevik.DorneDex.Job.Business.Common.Job.TimeInterval(timeStart, new global::Net.Tortevik.DorneDex.Job.Business.Common.Scheduler.Time(23, 59, 59)));
                    result.DailyBulinessTime.Add(new global::Net.Tortevik.DorneDex.Job.Business.Common.Job.TimeInterval(new global::Net.Tortevik.DorneDex.Job.Business.Common.Scheduler.Time(0, 0, 0), timeEnd));
                }
                else
                {
                    result.DailyBulinessTime.Add(new global::Net.Tortevik.DorneDex.Job.Business.Common.Job.TimeInterval(timeStart, timeEnd));
                }
            }

            return result;
        }
        /// <summary>
        /// Maps the service protocol and SSL mode to one client protocol value. FTP with None,
        /// Explicit or Implicit becomes Ftp, FtpExplicit or FtpImplicit, and SSH becomes FtpShh
        /// whatever the mode. Other modes or protocols throw.
        /// </summary>
        private static FtpProtocol ToFtpProtocol(global::Net.Tortevik.DorneDex.Destination.Ftp.Impl.FtpProtocol ftpProtocol, FtpSslMode ftpSslMode)
        {
            switch (ftpProtocol)
            {
                case global::Net.Tortevik.DorneDex.Destination.Ftp.Impl.FtpProtocol.Ftp:
                    switch (ftpSslMode)
                    {
                        case FtpSslMode.None:
                            return FtpProtocol.Ftp;

                        case FtpSslMode.Explicit:
                            return FtpProtocol.FtpExplicit;

                        case FtpSslMode.Implicit:
                            return FtpProtocol.FtpImplicit;

                        default:
                            throw new InvalidEnumArgumentException($"FTP mode {ftpSslMode} is not supported.");
                    }
                case global::Net.Tortevik.DorneDex.Destination.Ftp.Impl.FtpProtocol.Ssh:
                    return FtpProtocol.FtpShh;

                default:
                    throw new InvalidEnumArgumentException($"FTP protocol {ftpProtocol} is not supported.");
            }
        }

        /// <summary>
        /// Inverse of the method above, returning protocol and SSL mode as a pair; FtpShh pairs Ssh
        /// with None.
        /// </summary>
        private static KeyValuePair<global::Net.Tortevik.DorneDex.Destination.Ftp.Impl.FtpProtocol, FtpSslMode> ToFtpProtocol(FtpProtocol ftpProtocol)
        {
            switch (ftpProtocol)
            {
                case FtpProtocol.Ftp:
                    return new KeyValuePair<global::Net.Tortevik.DorneDex.Destination.Ftp.Impl.FtpProtocol, FtpSslMode>(global::Net.Tortevik.DorneDex.Destination.Ftp.Impl.FtpProtocol.Ftp,
                        FtpSslMode.None);

                case FtpProtocol.FtpShh:
                    return new KeyValuePair<global::Net.Tortevik.DorneDex.Destination.Ftp.Impl.FtpProtocol, FtpSslMode>(global::Net.Tortevik.DorneDex.Destination.Ftp.Impl.FtpProtocol.Ssh,
                        FtpSslMode.None);

                case FtpProtocol.FtpExplicit:
                    return new KeyValuePair<global::Net.Tortevik.DorneDex.Destination.Ftp.Impl.FtpProtocol, FtpSslMode>(global::Net.Tortevik.DorneDex.Destination.Ftp.Impl.FtpProtocol.Ftp,
                        FtpSslMode.Explicit);

                case FtpProtocol.FtpImplicit:
                    return new KeyValuePair<global::Net.Tortevik.DorneDex.Destination.Ftp.Impl.FtpProtocol, FtpSslMode>(global::Net.Tortevik.DorneDex.Destination.Ftp.Impl.FtpProtocol.Ftp,
                        FtpSslMode.Implicit);

                default:
                    throw new InvalidEnumArgumentException(nameof(FtpProtocol), (int) ftpProtocol, typeof (FtpProtocol));
            }
        }

        /// <summary>
        /// Builds the FTP connection from the client's settings. Protocol and SSL mode come from
        /// two calls to the pair converter above.
        /// </summary>
        public static FtpConfiguration ToFtpConfigurtion(this JobDestinationFtpInfo jobDestinationFtpInfo)
        {
            var result = new FtpConfiguration
            {
                HostName = jobDestinationFtpInfo.FtpDestinationSettingsInfo.HostName,
                Port = jobDestinationFtpInfo.FtpDestinationSettingsInfo.Port,
                Protocol = ToFtpProtocol(jobDestinationFtpInfo.FtpDestinationSettingsInfo.FtpProtocol).Key,
                SslMode = ToFtpProtocol(jobDestinationFtpInfo.FtpDestinationSettingsInfo.FtpProtocol).Value,
                MaxTransferSpeed = jobDestinationFtpInfo.FtpDestinationSettingsInfo.MaxSpeed,
                ConnectionMode = jobDestinationFtpInfo.FtpDestinationSettingsInfo.ConnectionType
            };

            // Advanced settings replace FtpSettings only when supplied. The fingerprint options
            // below are then written onto whatever FtpSettings holds.
            if (jobDestinationFtpInfo.FtpDestinationSettingsInfo.FtpAdvancedSettings != null)
            {
                result.FtpSettings = ToFtpConfiguration(jobDestinationFtpInfo.FtpDestinationSettingsInfo.FtpAdvancedSettings);
            }

            result.FtpSettings.VerifyServerFingerprint = jobDestinationFtpInfo.FtpDestinationSettingsInfo?.VerifyServerFingerprint ?? false;
            result.FtpSettings.SetServerFingerprintHex(jobDestinationFtpInfo.FtpDestinationSettingsInfo?.ServerFingerprint);
            
            return result;
        }

        /// <summary>
        /// Passes the advanced options to the FtpSettings constructor by position, so the argument
        /// order must match that constructor.
        /// </summary>
        public static FtpSettings ToFtpConfiguration(this FtpAdvancedSettingsInfo info)
        {
            return new FtpSettings(info.ConnectPassiveLater, info.DisableInvalidPassiveModeAddressWorkaround, info.EnableControlConnectionFlushing,
                info.PauseBeforeUploadClose, info.UseLargeBuffers, info.PreferedSshHostKeyAlgorithm, info.HostKeyAlgorithms, info.EnableMlst);
        }

        /// <summary>
        /// Builds the client's FTP settings from a stored connection. A null speed limit becomes 0,
        /// and the fingerprint is read back as hex.
        /// </summary>
        public static FtpDestinationSettingsInfo ToFtpDestinationSettingsInfo(this FtpConfiguration ftpConfiguration)
        {
            var result = new FtpDestinationSettingsInfo
            {
                Port = ftpConfiguration.Port,
                HostName = ftpConfiguration.HostName,
                ConnectionType = ftpConfiguration.ConnectionMode,
                MaxSpeed = ftpConfiguration.MaxTransferSpeed.GetValueOrDefault(),
                FtpProtocol = ToFtpProtocol(ftpConfiguration.Protocol, ftpConfiguration.SslMode),
                VerifyServerFingerprint = ftpConfiguration.FtpSettings.VerifyServerFingerprint,
                ServerFingerprint = ftpConfiguration.FtpSettings.GetServerFingerprintHex()
            };

            if (ftpConfiguration.FtpSettings != null)
            {
                result.FtpAdvancedSettings = ToFtpDestinationSettingsInfo(ftpConfiguration.FtpSettings);
            }

            return result;
        }

        /// <summary>
        /// A missing SSH host key algorithm defaults to DSS and a missing MLST switch to true. The
        /// algorithm is converted through byte, so the two enums must share values.
        /// </summary>
        public static FtpAdvancedSettingsInfo ToFtpDestinationSettingsInfo(this FtpSettings settings)
        {
            return new FtpAdvancedSettingsInfo
            {
                ConnectPassiveLater = settings.ConnectPassiveLater,
                DisableInvalidPassiveModeAddressWorkaround = settings.DisableInvalidPassiveModeAddressWorkaround,
                EnableControlConnectionFlushing = settings.EnableControlConnectionFlushing,
                PauseBeforeUploadClose = settings.PauseBeforeUploadClose,
                UseLargeBuffers = settings.UseLargeBuffers,
                PreferedSshHostKeyAlgorithm = (global::PRINORA.Channel.Contract.DataContract.Enum.SshHostKeyAlgorithm) (byte) settings.SshHostKeyAlgorithm.GetValueOrDefault(SshHostKeyAlgorithm.DSS),
                HostKeyAlgorithms = settings.HostKeyAlgorithms,
                EnableMlst = settings.EnableMlst.GetValueOrDefault(true)
            };
        }

        /// <summary>
        /// The container name is used both as a constructor argument and as the configuration's
        /// Name.
        /// </summary>
        public static StorageConfiguration ToAzureConfiguration(this JobDestinationAzureInfo x)
        {
            return new StorageConfiguration(x.AzureSettingsInfo.Container, x.AzureSettingsInfo.UseCustomEndpointSuffix, x.AzureSettingsInfo.CustomEndpointSuffix)
            {
                Name = x.AzureSettingsInfo.Container
            };
        }

        /// <summary>
        /// Storage class and server-side encryption are written as enum member attribute strings,
        /// and the bucket serves as both Name and BucketName.
        /// </summary>
        public static S3Configuration ToAmazonConfiguration(this global::PRINORA.Channel.Contract.DataContract.Destination.AmazonS3.JobDestinationAmazonS3Info x)
        {
            var result = new S3Configuration
            {
                StorageClass = x.AmazonSettingsInfo.StorageClass.GetEnumMemberAttrValue<AmazonS3StorageClass>(),
                Name = x.AmazonSettingsInfo.Bucket,
                BucketName = x.AmazonSettingsInfo.Bucket,
                Region = x.AmazonSettingsInfo.Region,
                ServerSideEncryptionMethod = x.AmazonSettingsInfo.AmazonS3ServerEncryption.GetEnumMemberAttrValue<AmazonS3ServerEncryption>(),
                TransferAcceleration = x.AmazonSettingsInfo.TransferAcceleration
            };

            return result;
        }

        /// <summary>
        /// The configuration name is the endpoint text followed directly by the bucket, with no
        /// separator: endpoint "ep" and bucket "b1" give "epb1". Preset type and addressing mode
        /// are cast numerically.
        /// </summary>
        public static S3CompatibleConfiguration ToS3Configuration(this JobDestinationS3CompatibleInfo x)
        {
            var result = new S3CompatibleConfiguration
            {
                Name = x.S3SettingsInfo.EndPoint + x.S3SettingsInfo.Bucket,
                BucketName = x.S3SettingsInfo.Bucket,
                EndPoint = x.S3SettingsInfo.EndPoint,
                AuthenticationRegion = x.S3SettingsInfo.AuthenticationRegion,
                SupportConcurrentUpload = x.S3SettingsInfo.SupportMultipartUpload,
                PresetType = (S3PresetType) x.S3SettingsInfo.PresetType,
                SignatureVersion = x.S3SettingsInfo.SignatureVersion,
                DisableUploadPayloadSigning = x.S3SettingsInfo.DisableUploadPayloadSigning,
                AddressingMode = (global::Net.Tortevik.DorneDex.Destination.Amazon.S3.Impl.S3Compatible.S3AddressingMode)x.S3SettingsInfo.AddressingMode
            };

            return result;
        }

        /// <summary>
        /// Reads the stored attribute strings back into the client's storage class and encryption
        /// enums.
        /// </summary>
        public static AmazonS3SettingsInfo ToAmazonDestinationSettingsInfo(this S3Configuration x)
        {
            return new AmazonS3SettingsInfo
            {
                Bucket = x.BucketName,
                StorageClass = x.StorageClass.GetEnumMemberValue<AmazonS3StorageClass>(),
                AmazonS3ServerEncryption = x.ServerSideEncryptionMethod.GetEnumMemberValue<AmazonS3ServerEncryption>(),
                Region = x.Region
            };
        }

        /// <summary>
        /// Preset type goes back through byte, and addressing mode is cast numerically.
        /// </summary>
        public static S3CompatibleSettingsInfo ToS3DestinationSettingsInfo(this S3CompatibleConfiguration x)
        {
            return new S3CompatibleSettingsInfo
            {
                Bucket = x.BucketName,
                EndPoint = x.EndPoint,
                AuthenticationRegion = x.AuthenticationRegion,
                SupportMultipartUpload = x.SupportConcurrentUpload,
                SignatureVersion = x.SignatureVersion,
                DisableUploadPayloadSigning = x.DisableUploadPayloadSigning,
                PresetType = (byte) x.PresetType,
                AddressingMode = (global::PRINORA.Channel.Contract.DataContract.Destination.S3Compatible.S3AddressingMode)x.AddressingMode
            };
        }

        /// <summary>
        /// Copies the container and custom endpoint suffix settings back for the client.
        /// </summary>
        public static AzureSettingsInfo ToAzureDestinationSettingsInfo(this StorageConfiguration x)
        {
            return new AzureSettingsInfo
            {
                Container = x.ContainerName,
                CustomEndpointSuffix = x.CustomEndpointSuffix,
                UseCustomEndpointSuffix = x.UseCustomEndpointSuffix
            };
        }

        /// <summary>
        /// The Dropbox token comes from the client's Token object. Unlike the other token
        /// converters, no creation time is set here.
        /// </summary>
        public static DropboxAccessInfo ToService(this global::PRINORA.Channel.Contract.DataContract.Destination.Dropbox.JobDestinationDropboxInfo info)
        {
            return new DropboxAccessInfo
            {
                TokenInfo = new DropboxTokenInfo
                {
                    AccessToken = info.Token.AccessToken,
                    RefreshToken = info.Token.RefreshToken,
                    ExpiresAt = info.Token.ExpiresAt,
                    TokenType = BearerTokenType,
                    DisplayName = info.Token.DislayName
                }
            };
        }

        /// <summary>
        /// CreatedAt is set to the moment of conversion, not to when the token was issued, and
        /// SingleToken is true.
        /// </summary>
        public static DriveAccessInfo ToService(this JobDestinationGoogleDriveInfo info)
        {
            return new DriveAccessInfo
            {
                TokenInfo = new global::DorneDex.Destination.GoogleDrive.Impl.TokenInfo
                {
                    AccessToken = info.GoogleDriveAccessInfo.AccessToken,
                    RefreshToken = info.GoogleDriveAccessInfo.RefreshToken,
                    ExpiresAt = info.GoogleDriveAccessInfo.ExpiresAt,
                    CreatedAt = DateTime.UtcNow,
                    TokenType = BearerTokenType,
                    Version = info.GoogleDriveAccessInfo.Version
                },
                SingleToken = true
            };
        }

        /// <summary>
        /// The OneDrive API type is cast numerically; the token gets the conversion time as
        /// CreatedAt.
        /// </summary>
        public static OneDriveAccessInfo ToService(this JobDestinationOneDriveInfo info)
        {
            return new OneDriveAccessInfo
            {
                TokenInfo = new global::Net.Tortevik.DorneDex.Destination.OneDrive.Impl.TokenInfo
                {
                    AccessToken = info.OneDriveAccessInfo.AccessToken,
                    RefreshToken = info.OneDriveAccessInfo.RefreshToken,
                    ExpiresAt = info.OneDriveAccessInfo.ExpiresAt,
                    CreatedAt = DateTime.UtcNow,
                    TokenType = BearerTokenType,
                },
                SingleToken = true,
                ApiType = (OneDriveServiceType) info.OneDriveAccessInfo.ApiServiceType
            };
        }

        /// <summary>
        /// Same pattern as OneDrive, with the OneDrive for Business API type cast numerically.
        /// </summary>
        public static OneDrive4BusinessAccessInfo ToService(this JobDestinationOneDrive4BusinessInfo info)
        {
            return new OneDrive4BusinessAccessInfo
            {
                TokenInfo = new global::Net.Tortevik.DorneDex.Destination.OneDrive4Business.Impl.TokenInfo
                {
                    AccessToken = info.OneDrive4BusinessAccessInfo.AccessToken,
                    RefreshToken = info.OneDrive4BusinessAccessInfo.RefreshToken,
                    ExpiresAt = info.OneDrive4BusinessAccessInfo.ExpiresAt,
                    CreatedAt = DateTime.UtcNow,
                    TokenType = BearerTokenType,
                },
                SingleToken = true,
                ApiType = (OneDriveForBusinessServiceType)info.OneDrive4BusinessAccessInfo.ApiServiceType
            };
        }

        /// <summary>
        /// The Box token gets the conversion time as CreatedAt and SingleToken true.
        /// </summary>
        public static BoxAccessInfo ToService(this JobDestinationBoxInfo info)
        {
            return new BoxAccessInfo
            {
                TokenInfo = new BoxTokenInfo
                {
                    AccessToken = info.BoxAccessInfo.AccessToken,
                    RefreshToken = info.BoxAccessInfo.RefreshToken,
                    ExpiresAt = info.BoxAccessInfo.ExpiresAt,
                    CreatedAt = DateTime.UtcNow,
                    TokenType = BearerTokenType,
                },
                SingleToken = true
            };
        }

        /// <summary>
        /// The account id and application key form the access info, and the bucket name is copied.
        /// </summary>
        public static BackBlazeConfiguration ToBackBlazeConfiguration(this JobDestinationBackBlazeInfoDto x)
        {
            var result = new BackBlazeConfiguration()
            {
                AccessInfo = new BackBlazeAccessInfo(x.BackBlazeAccessInfo.AccountId, x.BackBlazeAccessInfo.ApplicationKey),
                BucketName = x.BackBlazeSettingsInfo.BucketName
            };
            return result;
        }

        /// <summary>
        /// Only the bucket name is returned to the client; the key pair is not.
        /// </summary>
        public static BackBlazeSettingsInfoDto ToBackBlazeDestinationSettingsInfo(this BackBlazeConfiguration x)
        {
            return new BackBlazeSettingsInfoDto()
            {
                BucketName = x.BucketName,
            };
        }

        /// <summary>
        /// Yandex Disk is the only token converter here that sets SingleToken to false.
        /// </summary>
        public static YDAccessInfo ToService(this JobDestinationYandexDiskInfoDto info)
        {
            return new YDAccessInfo
            {
                TokenInfo = new YDTokenInfo
                {
                    AccessToken = info.YandexDiskAccessInfo.AccessToken,
                    RefreshToken = info.YandexDiskAccessInfo.RefreshToken,
                    ExpiresAt = info.YandexDiskAccessInfo.ExpiresAt,
                    CreatedAt = DateTime.UtcNow,
                    TokenType = BearerTokenType
                },
                SingleToken = false
            };
        }

        /// <summary>
        /// The credentials id is the local part of the stored id.
        /// </summary>
        public static JobCredentialsInfo ToDesktopInfo(this JobCredentialsShortInfo jobCredentialsInfo)
        {
            return new JobCredentialsInfo
            {
                CredentialsId = jobCredentialsInfo.Id.LocalId,
                ServerType = jobCredentialsInfo.ServerType,
                Name = jobCredentialsInfo.Name,
                IsIntegratedSecurity = jobCredentialsInfo.IsIntegratedSecurity,
                UserName = jobCredentialsInfo.UserName
            };
        }
        
        /// <summary>
        /// Assembles the full client backup job from a service job by calling the converters above.
        /// Backup options are converted together with the database conditions, so the
        /// offline-database flag is rebuilt.
        /// </summary>
        public static BackupJobInfo ToDesktopData(this JobInfoBase jobInfoService, 
            ServiceContext serviceContext)
        {
            var result = new BackupJobInfo
            {
                CompressionInfo = ToDesktopData(jobInfoService.CompressionInfo),
                DataBackupInfo = ToDesktopData(jobInfoService.DatabaseBackupInfo),
                EmailInfo = ToDesktopData(jobInfoService.EmailInfo),
                ScriptsInfo = ToDesktopData(jobInfoService.JobScripts),
                FolderBackupInfo = ToDesktopData(jobInfoService.FolderBackupInfo),
                BackupOptionsInfo = ToDesktopInfo(jobInfoService.DatabaseBackupInfo.BackupOptions, jobInfoService.DatabaseBackupInfo.DatabaseBackupConditions),
                CommonBackupOptionsInfo = ExtractCommonBackupOptions(jobInfoService, serviceContext)
            };

            return result;
        }

        /// <summary>
        /// Builds the client's license view from the license state and the agent's identity,
        /// logging the state and the result at debug level.
        /// </summary>
        public static LicenseInfo ToDesktopData(this PrinoraLicenseState state, ServiceContext context)
        {
            Log.Debug($"{nameof(ToDesktopData)}. Begin. State: \"{state}\".");

            // The short key is the last four characters: "ABCD-1234" gives "1234", keys of four or
            // fewer characters are shown whole, and null or empty gives empty. A missing
            // subscription end becomes DateTime.MaxValue.
            var result = new LicenseInfo
            {
                LicenseType = (LicenseType)(byte)state.LicenseType,
                LicenseShortKey = string.IsNullOrEmpty(state.LicenseKey) ? string.Empty : (state.LicenseKey.Length > 4 ? state.LicenseKey.Remove(0, state.LicenseKey.Length - 4) : state.LicenseKey),
                LicenseKey = state.LicenseKey,
                MaxAllowedVersion = new global::PRINORA.Channel.Contract.DataContract.VersionInfo
                {
                    // Missing version parts become int.MaxValue, so no version limit applies; the
                    // revision is always int.MaxValue. Each feature's error falls back to
                    // BadRequestMessage, and its upgrade URL to the features page.
                    MajorVersion = state.MaxAllowedVersion?.MajorVersion ?? int.MaxValue,
                    MinorVersion = state.MaxAllowedVersion?.MinorVersion ?? int.MaxValue,
                    PatchVersion = state.MaxAllowedVersion?.PatchVersion ?? int.MaxValue,
                    RevisionVersion = int.MaxValue
                },
                BadRequestMessage = state.BadRequestMessage,
                Alert = state.Alert,
                StopTrialDate = state.StopTrialDate,
                ApplicationKey = context.AgentIdentificator.AgentKey,
                ComputerName = context.AgentIdentificator.AgentName,
                StopSubscriptionDate = state.StopSubscriptionsDate ?? DateTime.MaxValue,
                LicenseEndpoint = new LicenseEndpointInfo
                {
                    PurchaseLicenseUrl = state.PurchaseLicenseUrlDecode,
                    RenewSubscriptionUrl = state.RenewSubscriptionUrlDecode,
                    DownloadMaxAllowedVersionUrl = state.DownloadMaxAllowedVersionUrl,
                    SuppurtUrl = state.GetSupportUrl()
                },
                EmailNotificationFeature = new SubscriptionFeatureInfo
                {
                    FeatureState = state.EmailNotificationFeature.PrinoraSubscriptionFeatureState,
                    ErrorMessage = string.IsNullOrEmpty(state.EmailNotificationFeature.UiWarningMessage) ? state.BadRequestMessage : state.EmailNotificationFeature.UiWarningMessage,
                    UpgradeText = state.EmailNotificationFeature.UpgradeMessageText,
                    UpgradeUrl = string.IsNullOrEmpty(state.EmailNotificationFeature.UpgradeUri) ? ProductProvider.ProductInfo.FeaturesPage : state.EmailNotificationFeature.UpgradeUri,
                    IsActiveByDefault = state.EmailNotificationFeature.IsActivyByDefault ?? true
                },
                WebLogFeatureInfo = new SubscriptionFeatureInfo
                {
                    FeatureState = state.WebLogFeature.PrinoraSubscriptionFeatureState,
                    ErrorMessage = string.IsNullOrEmpty(state.WebLogFeature.UiWarningMessage) ? state.BadRequestMessage : state.WebLogFeature.UiWarningMessage,
                    UpgradeText = state.WebLogFeature.UpgradeMessageText,
                    UpgradeUrl = string.IsNullOrEmpty(state.WebLogFeature.UpgradeUri) ? ProductProvider.ProductInfo.FeaturesPage : state.WebLogFeature.UpgradeUri,
                    IsActiveByDefault = state.WebLogFeature.IsActivyByDefault ?? true
                },
                DownAlertFeature = new SubscriptionFeatureInfo
                {
                    FeatureState = state.DownAlertFeature.PrinoraSubscriptionFeatureState,
                    ErrorMessage = string.IsNullOrEmpty(state.DownAlertFeature.UiWarningMessage) ? state.BadRequestMessage : state.DownAlertFeature.UiWarningMessage,
                    UpgradeText = state.DownAlertFeature.UpgradeMessageText,
                    UpgradeUrl = string.IsNullOrEmpty(state.DownAlertFeature.UpgradeUri) ? ProductProvider.ProductInfo.FeaturesPage : state.DownAlertFeature.UpgradeUri,
                    IsActiveByDefault = state.DownAlertFeature.IsActivyByDefault.GetValueOrDefault(false)
                }
            };

            Log.Debug($"{nameof(ToDesktopData)}. Return: \"{result}\".");

            return result;
        }

        /// <summary>
        /// Disabled FTP proxy settings give null; enabled ones always use basic authentication.
        /// </summary>
        public static FtpProxySettings ToFtpProxySettings(this FtpProxySettingsInfo ftpProxySettings)
        {
            if (!ftpProxySettings.Enabled)
            {
                return null;
            }

            return new FtpProxySettings
            {
                Host = ftpProxySettings.Address,
                AuthenticationMethod = FtpProxyAuthentication.Basic,
                Port = ftpProxySettings.Port,
                Credentials = new UserCredentials
                {
                    UserName = ftpProxySettings.UserName,
                    Password = ftpProxySettings.Password,
                },
                BypassProxyOnLocal = ftpProxySettings.Bypass,
                ProxyType = ftpProxySettings.FtpProxyType
            };
        }

        /// <summary>
        /// Same as the FTP proxy, plus the local port range; disabled settings give null.
        /// </summary>
        public static SocketProxySettings ToSFtpProxySettings(this SftpProxySettingsInfo sftpProxySettings)
        {
            if (!sftpProxySettings.Enabled)
            {
                return null;
            }

            return new SocketProxySettings
            {
                Host = sftpProxySettings.Address,
                AuthenticationMethod = SocketProxyAuthentication.Basic,
                Port = sftpProxySettings.Port,
                Credentials = new UserCredentials
                {
                    UserName = sftpProxySettings.UserName,
                    Password = sftpProxySettings.Password,
                },
                BypassProxyOnLocal = sftpProxySettings.Bypass,
                ProxyType = sftpProxySettings.FtpProxyType,
                LocalPortRange = new PortRange
                {
                    Port = sftpProxySettings.LocalPort,
                    PortMax = sftpProxySettings.MaxPort,
                    PortMin = sftpProxySettings.MinPort,
                    RangeType = sftpProxySettings.PortRangeType
                }
            };
        }
        /// <summary>
        /// Returns null when the proxy is disabled; otherwise copies address, default-credential
        /// switch, credentials and bypass flag.
        /// </summary>
        public static WebProxySettings ToWebProxySettings(this WebProxySettingsInfo webProxySettingsInfo)
        {
            var log = Log;
            log.Debug("{0}. Begin. Enabled: \"{1}\".", nameof(ToWebProxySettings), webProxySettingsInfo.Enabled);

            WebProxySettings result;

            if (webProxySettingsInfo.Enabled)
            {
                // The password is logged only as asterisks of the same length, so "secret" logs as
                // "******" and a null password logs as empty.
                log.Debug("{0}. Address: \"{1}\"; UseDefaultCredentials: \"{2}\"; UserName: \"{3}\"; Password: \"{4}\"; BypassProxyOnLocal: \"{5}\".",
                    nameof(ToWebProxySettings), webProxySettingsInfo.Address, webProxySettingsInfo.UseDefaultCredentials, webProxySettingsInfo.UserName,
                        new string('*', (webProxySettingsInfo.Password ?? string.Empty).Length), webProxySettingsInfo.Bypass);

                result = new WebProxySettings
                {
                    Address = webProxySettingsInfo.Address,
                    UseDefaultCredentials = webProxySettingsInfo.UseDefaultCredentials,
                    Credentials = new UserCredentials { UserName = webProxySettingsInfo.UserName, Password = webProxySettingsInfo.Password },
                    BypassProxyOnLocal = webProxySettingsInfo.Bypass,
                };
            }
            else
            {
                result = null;
            }

            log.Debug("{0}. Return: \"{1}\".", nameof(ToWebProxySettings), result);

            return result;
        }

        /// <summary>
        /// Plain numeric cast, so both LogOnType enums must share their values.
        /// </summary>
        public static global::Net.Tortevik.DorneDex.Job.Business.Common.Job.LogOnType ToServiceData(this global::PRINORA.Channel.Contract.DataContract.JobInfo.JobCredentials.LogOnType value)
        {
            return (global::Net.Tortevik.DorneDex.Job.Business.Common.Job.LogOnType)value;
        }

        /// <summary>
        /// The encryption method is cast numerically, unlike ToService below, which uses the switch
        /// table.
        /// </summary>
        public static EncryptionInfo ToDesktopData(this IEncryptionInfo encryptionInfo)
        {
            return new EncryptionInfo
            {
                Password = encryptionInfo.Password,
                IsEncryptionEnabled = encryptionInfo.IsEncryptionEnabled,
                EncryptionMethod = (EncryptionMethod)encryptionInfo.EncryptionMethod,
                EncryptionStrength = encryptionInfo.EncryptionStrength
            };
        }

        public static DecryptionInfo ToDesktopData(this IDecryptionInfo decryptionInfo)
        {
            return new DecryptionInfo
            {
                IsDecryptionEnabled = decryptionInfo.IsDecryptionEnabled,
                Password = decryptionInfo.Password,
            };
        }

        /// <summary>
        /// The method goes through the switch-based ToServiceData above, so an unsupported value
        /// throws here.
        /// </summary>
        public static global::Net.Tortevik.DorneDex.Job.Compression.EncryptionInfo ToService(this EncryptionInfo encryptionInfo)
        {
            return new global::Net.Tortevik.DorneDex.Job.Compression.EncryptionInfo
            {
                Password = encryptionInfo.Password,
                IsEncryptionEnabled = encryptionInfo.IsEncryptionEnabled,
                EncryptionMethod = encryptionInfo.EncryptionMethod.ToServiceData(),
                EncryptionStrength = encryptionInfo.EncryptionStrength,
            };
        }

        public static global::Net.Tortevik.DorneDex.Job.Compression.DecryptionInfo ToService(this DecryptionInfo decryptionInfo)
        {
            return new global::Net.Tortevik.DorneDex.Job.Compression.DecryptionInfo
            {
                IsDecryptionEnabled = decryptionInfo.IsDecryptionEnabled,
                Password = decryptionInfo.Password,
            };
        }

        /// <summary>
        /// A null source returns null; otherwise all four token fields are copied.
        /// </summary>
        public static EmailOauthTokenInfo ToTokenInfo(this EmailOauthInfo emailOauthInfo)
        {
            if (emailOauthInfo == null)
            {
                return null;
            }

            return new EmailOauthTokenInfo
            {
                AccessToken = emailOauthInfo.AccessToken,
                RefreshToken = emailOauthInfo.RefreshToken,
                ExpiresAt = emailOauthInfo.ExpiresAt,
                AccountEmail = emailOauthInfo.AccountEmail
            };
        }

        /// <summary>
        /// Mirror of ToTokenInfo, with the same null handling.
        /// </summary>
        public static EmailOauthInfo ToEmailOauthInfo(this EmailOauthTokenInfo tokenInfo)
        {
            if (tokenInfo == null)
            {
                return null;
            }

            return new EmailOauthInfo
            {
                AccessToken = tokenInfo.AccessToken,
                RefreshToken = tokenInfo.RefreshToken,
                ExpiresAt = tokenInfo.ExpiresAt,
                AccountEmail = tokenInfo.AccountEmail
            };
        }

        /// <summary>
        /// Display copy: the access and refresh tokens are left out, keeping only expiry and
        /// account email.
        /// </summary>
        public static EmailOauthInfo ToMaskedEmailOauthInfo(this EmailOauthInfo source)
        {
            if (source == null)
            {
                return null;
            }

            return new EmailOauthInfo
            {
                ExpiresAt = source.ExpiresAt,
                AccountEmail = source.AccountEmail
            };
        }

        /// <summary>
        /// Same copy as the initDatabaseBackupInfo helper above: database names, the all-non-system
        /// flag and comma-split exclusions, returning the same object.
        /// </summary>
        private static IDatabaseBackupInfo SetDatabases(this IDatabaseBackupInfo result, DataBackupInfo databaseBackupInfo)
        {
            result.Databases = databaseBackupInfo
                .DataBases
                .Select(info =>
                {
                    return info.Name;
                })
                .ToArray();
            result.AllNonSystemDatabases = databaseBackupInfo.AllNonSystemDatabases;
            result.ExcludeDatabases = (databaseBackupInfo.ExcludeDatabases ?? string.Empty).Split(',');
            return result;
        }

        /// <summary>
        /// The logger is fetched from LogManager on each access rather than stored in a field.
        /// </summary>
        private static NLog.Logger Log => LogManager.GetCurrentClassLogger();


    }
}
