/*
 * Supports a restore job with checks and lookups around the backup files it restores. Backup files
 * are validated against the extensions the target server type accepts, and one backup file is
 * picked from the extracted files. The job's stored data is fetched through a local trace channel
 * and deserialized into a RestoreJobInfo. FindBackupsChain works out which earlier backups a
 * chosen restore point depends on, reading only the type and time that IObjectBackupInfo exposes.
 * GetJobCredentials loads the job's stored credentials through the client content channel.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Net.Tortevik.DorneDex.Job.Business.Common.Job;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Net.Tortevik.DorneDex.Log.Backup;
using Net.Tortevik.DorneDex.Log.ClientContent;
using Net.Tortevik.DorneDex.Log.Communication;
using Net.Tortevik.DorneDex.Log.Trace;
using Net.Tortevik.DorneDex.Messages.Data.Job;
using Net.Tortevik.DorneDex.Tools.Wcf;
using Tortevik.SqlServerMeta;
using Tortevik.SqlServerMeta.ServerFeature;
using DorneDex.Destination.Provider.Data;
using NLog;
using Logger = NLog.Logger;
using Net.Tortevik.DorneDex.Log.Core;
using Net.Tortevik.DorneDex.Log.Core.Ext;
using Net.Tortevik.DorneDex.Client.Resources.Data;

namespace Net.Tortevik.DorneDex.Job.Core.RestoreJob.Helpers
{
    using ServerType = global::Tortevik.SqlServerMeta.ServerType;

    internal static class RestoreJobHelper
    {
        /// <summary>
        /// Checks the type of the backup.
        /// </summary>
        internal static bool CheckBackupType(IDatabaseConnectionInfo connectionInfo, IEnumerable<FileInfo> filesToRestore, out InvalidOperationException exception)
        {
            Logger logger = Log;
            logger.Debug("{0}. Begin. ConnectionInfo: \"{1}\".", "CheckBackupType", connectionInfo);
            bool result;
            try
            {
                ServerType serverType = connectionInfo.ServerType;
                ISqlServerFeatures dbServerFeatures = ServerFeaturesFactory.GetServerFeatures(serverType);
                // Every file whose name fails the extension check for this server type is
                // collected. An empty input yields no invalid files and a true result.
                FileInfo[] array = filesToRestore.Where(p => !JobHelper.IsBackupFileNameExtensionValid(p.Name, dbServerFeatures.GetDatabaseBackupFileExtensionPatterns())).ToArray();
                if (array.Any())
                {
                    // Extensions are deduplicated, so failing files a.txt and b.txt put .txt into
                    // the message only once.
                    IEnumerable<string> arg = (from x in array
                        select x.Extension).Distinct();
                    // The error is handed back through the out parameter instead of being thrown,
                    // so the caller decides whether to fail.
                    exception = new InvalidOperationException(string.Format(Net.Tortevik.DorneDex.Client.Resources.Data.Strings.Sql_InvalidBackupFileExtError2, string.Join(", ", arg), serverType.GetName()));
                }
                else
                {
                    exception = null;
                }
            }
            catch (Exception exception2)
            {
                logger.Error(exception2, "CheckBackupType");
                throw;
            }

            // The result is true exactly when no exception was built.
            result = exception == null;
            logger.Debug("{0}. Return: \"{1}\".", "CheckBackupType", result);
            return result;
        }

        /// <summary>
        /// Gets the backup file.
        /// </summary>
        /// <param name="uncompressedFiles">The uncompressed files.</param>
        /// <param name="fileNameWithoutExtension">Name of the file without extension.</param>
        /// <returns></returns>
        /// <exception cref="InvalidOperationException">Backup file not found.</exception>
        internal static FileInfo GetBackupFile(FileInfo[] uncompressedFiles, string fileNameWithoutExtension)
        {
            Logger logger = Log;
            logger.Debug("{0}. Begin. FileNameWithoutException: \"{1}\".", "GetBackupFile", fileNameWithoutExtension);
            FileInfo result;
            try
            {
                // With several files, the first whose name without extension matches
                // case-insensitively is chosen. For [db.bak, db.log] and "DB", both match and
                // db.bak is returned. A single file is returned whatever its name, and an empty
                // array throws.
                if (uncompressedFiles.Length > 1)
                {
                    result = uncompressedFiles.FirstOrDefault(info => string.Equals(Path.GetFileNameWithoutExtension(info.FullName), fileNameWithoutExtension, StringComparison.InvariantCultureIgnoreCase));
                    if (result == null)
                    {
                        throw new InvalidOperationException("Backup file not found.");
                    }
                }
                else if (uncompressedFiles.Length == 1)
                {
                    result = uncompressedFiles.First();
                }
                else
                {
                    throw new InvalidOperationException("Backup file not found.");
                }
            }
            catch (Exception exception)
            {
                logger.Error(exception, "GetBackupFile");
                throw;
            }

            logger.Debug("{0}. Return: \"{1}\".", "GetBackupFile", result.FullName);
            return result;
        }

        /// <summary>
        /// Reloads the job information.
        /// </summary>
        /// <param name="jobInfo">The job information.</param>
        /// <exception cref="InvalidOperationException">Job not found.</exception>
        internal static RestoreJobInfo ReloadJobInfo(this IJobInfo jobInfo)
        {
            Logger logger = Log;
            logger.Debug("{0}. Begin.", "ReloadJobInfo");
            RestoreJobInfo result;
            try
            {
                // UsingF opens a trace channel for this one call. A null reply means the job id is
                // unknown and becomes an error.
                JobDataInfo jobDataInfo = LocalChannels.CreateJobTraceChannelFactory().UsingF((IJobTrace f) => f.GetJobDataInfo(jobInfo.Id, false, false));
                if (jobDataInfo == null)
                {
                    throw new InvalidOperationException(string.Format(Net.Tortevik.DorneDex.Client.Resources.Data.Strings.Cli_JobNotFoundError1, jobInfo.Id));
                }
                result = new RestoreJobInfo();
                logger.Debug("{0}. Parse the job info.", "ReloadJobInfo");
                using (XDataSerializer xDataSerializer = new XDataSerializer(true))
                {
                    // Deserialization fills a fresh RestoreJobInfo, so nothing from the passed
                    // jobInfo carries over except the values set below.
                    xDataSerializer.LoadRef(jobDataInfo.JobInfo, ref result);

                    if (result.RetoreJobInfos != null)
                    {
                        // Restore point times are marked as local without shifting their value,
                        // and null entries are skipped.
                        result.RetoreJobInfos.Where(p => p != null).ToList().ForEach(p => p.DateTime = DateTime.SpecifyKind(p.DateTime.Value, DateTimeKind.Local));
                    }
                }
                // Id, Oid and Name are set after deserialization and override the stored data. A
                // missing or empty oid becomes Guid.Empty.
                result.Id = jobInfo.Id;
                result.Oid = string.IsNullOrEmpty(jobDataInfo.Oid) ? Guid.Empty : Guid.Parse(jobDataInfo.Oid);
                result.Name = jobDataInfo.JobName;
            }
            catch (Exception exception)
            {
                logger.Error(exception, "ReloadJobInfo");
                throw;
            }

            logger.Debug("{0}. Return: \"{1}\".", "ReloadJobInfo", result);
            return result;
        }

        /// <summary>
        /// Finds the backups chain.
        /// </summary>
        /// <typeparam name="T">The type of the backup schedule.</typeparam>
        /// <param name="lastBackupInChain">The last backup in chain.</param>
        /// <param name="backupObjectShortInfos">The job restore points.</param>
        /// <returns>Restore points required for backup.</returns>
        internal static IEnumerable<T> FindBackupsChain<T>(T lastBackupInChain, IEnumerable<T> backupObjectShortInfos, Net.Tortevik.DorneDex.Log.Core.ILogger logger) where T : IObjectBackupInfo
        {
            // The chain is built newest first, starting with the chosen backup itself.
            List<T> result = new List<T>
            {
                lastBackupInChain
            };
            switch (lastBackupInChain.ObjectType)
            {
                // An incremental backup depends only on the newest full backup taken before it.
                case ObjectType.DatabaseIncBackup:
                    {
                        // last full backup to restore
                        {
                            AddOneLastFullBackupIfAny(lastBackupInChain.BackupAt);
                        }

                        break;
                    }
                case ObjectType.DatabaseDifferentialBackup:
                case ObjectType.DatabaseTransactionLogCopyOnlyBackup:
                case ObjectType.DatabaseTransactionLogBackup:
                    // Earlier backups are walked newest first, skipping full copy-only and regular
                    // log backups. Each one is added until a full backup ends the chain, or until
                    // an incremental adds its own full backup and ends it. Example: for full@1,
                    // diff@2, log@3 and chosen log@4, the result is log@4, diff@2, full@1, with
                    // log@3 skipped.
                    foreach (T current in from p in backupObjectShortInfos
                                          where p.BackupAt < lastBackupInChain.BackupAt
                                          where p.ObjectType != ObjectType.DatabaseFullCopyOnlyBackup
                                          where p.ObjectType != ObjectType.DatabaseTransactionLogBackup
                                          orderby p.BackupAt descending
                                          select p)
                    {
                        result.Add(current);
                        if (current.ObjectType == ObjectType.DatabaseFullBackup)
                        {
                            break;
                        }
                        if (current.ObjectType == ObjectType.DatabaseIncBackup)
                        {
                            AddOneLastFullBackupIfAny(current.BackupAt);
                            break;
                        }
                    }
                    break;
                default:
                    throw new InvalidOperationException(string.Format("Unexpected backup type: {0}.", lastBackupInChain.ObjectType));
                // A full or copy-only backup stands alone, so the chain is only the chosen backup.
                case ObjectType.DatabaseFullBackup:
                case ObjectType.FolderFullBackup:
                case ObjectType.DatabaseFullCopyOnlyBackup:
                    break;
            }

            // A chain without a full or full copy-only backup cannot be restored. This is the case
            // when no earlier full backup was found.
            if (!result.Where(p => p.ObjectType == ObjectType.DatabaseFullBackup).Any() && 
                !result.Where(p => p.ObjectType == ObjectType.DatabaseFullCopyOnlyBackup).Any())
            {
                throw new InvalidOperationException(logger.LogError("Job_FullBackupNotFoundError").GetMessageText());
            }

            return result;

            // Appends the newest full backup strictly older than timeStamp. If there is none,
            // nothing is added and the check above raises the error.
            void AddOneLastFullBackupIfAny(DateTime? timeStamp)
            {
                T first = (from p in backupObjectShortInfos
                           where p.ObjectType == ObjectType.DatabaseFullBackup
                           where p.BackupAt < timeStamp
                           orderby p.BackupAt descending
                           select p).FirstOrDefault();
                if (first != null)
                {
                    result.Add(first);
                }
            }
        }

        /// <summary>
        /// Returns every ObjectType value except FolderFullBackup and Unknown, so enum members
        /// added later are included automatically.
        /// </summary>
        internal static ObjectType[] GetAllDatabaseObjectTypes()
        {
            return (from p in Enum.GetValues(typeof(ObjectType)).Cast<ObjectType>()
                    where p != ObjectType.FolderFullBackup
                    where p != ObjectType.Unknown
                    select p).ToArray();
        }

        internal static JobCredentials GetJobCredentials(RestoreJobInfo restoreJobInfo)
        {
            // Without a job id there is nothing to look up, so null is returned.
            if (restoreJobInfo.Id == null)
            {
                return null;
            }
            string jobCredentials = LocalChannels.CreateClientContentChannelFactory().UsingF(client => client.GetJobCredentialsRaw(new JobCredentialsRequest
            {
                JobId = restoreJobInfo.Id
            }));
            // An empty reply gives default credentials rather than null, and any other reply is
            // deserialized.
            return string.IsNullOrEmpty(jobCredentials)
                ? new JobCredentials()
                : XDataSerializer.LoadInstance<JobCredentials>(jobCredentials, true);
        }

        /// <summary>
        /// Logger.
        /// </summary>
        private static NLog.Logger Log
        {
            get { return LogManager.GetCurrentClassLogger(); }
        }

        /// <summary>
        /// Supplies the two values FindBackupsChain uses to order backups and to decide which of
        /// them a restore depends on.
        /// </summary>
        public interface IObjectBackupInfo
        {
            ObjectType ObjectType { get; }
            DateTime BackupAt { get; }
        }
    }
}
