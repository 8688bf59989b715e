/*
 * Decides for each database whether a local PostgreSQL backup runs as full or incremental. Full
 * requests go to the base handler. Incremental requests are checked against the newest earlier
 * backup result fetched over a job-trace channel, and fall back to full when that result is
 * missing or not confirmed on a destination. The handler also sets the output file extension to
 * .sql and takes the list of backup extensions from PostgreSqlServerFeatures.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Job.Business.Common;
using Net.Tortevik.DorneDex.Job.Business.Common.Job;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Net.Tortevik.DorneDex.Log.Communication;
using Net.Tortevik.DorneDex.Log.Trace;
using Net.Tortevik.DorneDex.Tools.Wcf;
using NLog;
using Tortevik.SqlServerMeta.ServerFeature;
using JobBackupType = Net.Tortevik.DorneDex.Messages.Data.Job.JobBackupType;

namespace DorneDex.Job.PostgreSql.Impl.Local
{
    public class LocalPostgreSqlDatabaseHandler : BaseDatabaseHandler
    {
        public LocalPostgreSqlDatabaseHandler(IJob job) : base(job)
        {
        }

        public override (IDbBackupType backupType, ObjectBackupAction action) EvaluateBackupType(
            JobId jobId,
            IJobInfo jobInfo,
            IJobRunInfo jobRunInfo,
            string objectName,
            IDbBackupType jobBackupType,
            IScheduleInfo scheduleInfo = null,
            DateTime? jobLastBackupAt = default)
        {
            // Only Full and Incremental are handled; any other type throws.
            switch (jobBackupType.BackupType)
            {
                case SqlBackupType.Full:
                    return base.EvaluateBackupType(jobId, jobInfo, jobRunInfo, objectName, jobBackupType, scheduleInfo, jobLastBackupAt);

                case SqlBackupType.Incremental:
                    return EvaluateBackupTypeForInc(jobId, jobInfo, jobRunInfo, objectName, jobBackupType, scheduleInfo, jobLastBackupAt);

                default:
                    throw new ArgumentOutOfRangeException(nameof(jobBackupType.BackupType), jobBackupType.BackupType,
                        $"The backup type is not supported. Method: \"{nameof(EvaluateBackupType)}\". Class: \"PostgreSqlDatabaseHandler\".");
            }
        }

        private (IDbBackupType type, ObjectBackupAction action) EvaluateBackupTypeForInc(JobId jobId, IJobInfo jobInfo, IJobRunInfo jobRunInfo, string objectName,
            IDbBackupType jobBackupType, IScheduleInfo scheduleInfo, DateTime? jobLastBackupAt)
        {
            Log.Debug($"{nameof(EvaluateBackupTypeForInc)}. Begin.");

            // The local ids of all job destinations, so that the lookup only covers results stored
            // on this job's destinations.
            var dstIds = jobInfo.Destinations.Select(x => x.Configuration.Id.LocalId).ToArray();

            (IDbBackupType type, ObjectBackupAction action) result;

            // The trace channel is created for this call only, and the query is limited to this
            // job, this object name and these destinations.
            var lastObjInfos = WcfExtensions.UsingF(
                LocalChannels.CreateJobTraceChannelFactory(),
                f => f.GetLastObjectBackupResults(jobId, new byte[] { 1, 5 }, objectName, new[] { 'f', 'i' }, dstIds),
                true, 3);

            if (lastObjInfos.Any())
            {
                // Only the newest result by BackupAt decides the outcome.
                var lastBackupInfo = lastObjInfos.OrderByDescending(p => p.BackupAt).First();

                // The incremental is kept only if the newest backup succeeded and at least one
                // destination recorded a success at or after that backup's time. Otherwise the
                // backup is forced to full.
                if (lastBackupInfo.IsSuccess && lastBackupInfo.DestinationResults.Where(p => p.IsSuccess).Any(p => p.BackupAt >= lastBackupInfo.BackupAt))
                {
                    result = (jobBackupType, ObjectBackupAction.Backup);
                }
                else
                {
                    // The previous type is used only in the warning text.
                    var lastBackupType = new DbSqlBackupType(lastBackupInfo.BackupType);

                    result = (new DbSqlBackupType(JobBackupType.Full), ObjectBackupAction.Backup);

                    // Writes the previous type, its local time in the "U" format, the database and
                    // the new type, so the switch to full shows up in the run log.
                    jobRunInfo.Logger.LogWarning("Job_ChangeBackupType4", "LastBackupType", lastBackupType.Name, "LastBackupTime",
                        lastBackupInfo.BackupAt.ToLocalTime().ToString("U"), "Database", objectName, "BackupType", result.type.Name);
                }
            }
            else
            {
                // With no earlier result at all, an incremental has nothing to build on, so a full
                // backup runs without a warning.
                result = (new DbSqlBackupType(JobBackupType.Full), ObjectBackupAction.Backup);
            }

            Log.Debug($"{nameof(EvaluateBackupTypeForInc)}. Return: \"{result}\".");

            return result;
        }

        protected override string GetOutputFileExt()
        {
            return ".sql";
        }

        public override IEnumerable<string> GetBackupExtensions()
        {
            return new PostgreSqlServerFeatures().GetBackupFileExtensions();
        }


        /// <summary>
        /// The logger is looked up on every access instead of being cached.
        /// </summary>
        private static Logger Log
        {
            get { return LogManager.GetCurrentClassLogger(); }
        }
    }
}
