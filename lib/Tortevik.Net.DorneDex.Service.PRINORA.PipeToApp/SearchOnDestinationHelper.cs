using System;
using System.Collections.Generic;
using System.Linq;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Context.Context.Data;
using Net.Tortevik.DorneDex.Destination.Core;
using Net.Tortevik.DorneDex.Job.Business.Common.Cleanup;
using Net.Tortevik.DorneDex.Job.Business.Common.Job;
using Net.Tortevik.DorneDex.Job.Cli.Business.Ext;
using NLog;
using PRINORA.Channel.Contract.DataContract.Restore;
using Tortevik.Net.DorneDex.Service.Context;
using Tortevik.SqlServerMeta.ServerFeature;
using BackupType = PRINORA.Channel.Contract.DataContract.BackupType;

namespace Tortevik.Net.DorneDex.Service.PRINORA.PipeToApp
{
	/// <summary>
	/// What a restore can take from a job's destinations: the backup files found in the job's
	/// folder on each destination, read by their names (database or folder, kind of backup and
	/// time), as the restore job searches them.
	/// </summary>
	public static class SearchOnDestinationHelper
	{
		private static readonly Logger Log = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// The backups of the job's kind of server found on its destinations, of the given kinds
		/// only (all kinds when none are given), newest first; a backup stored as several files
		/// counts once. A destination that cannot be searched is logged and skipped.
		/// </summary>
		public static RestoreItemsSourceInfo SearchOnDestination(ServiceContext serviceContext, JobId jobId, BackupType[] backupTypes)
		{
			if (serviceContext == null) throw new ArgumentNullException(nameof(serviceContext));
			if (jobId == null) throw new ArgumentNullException(nameof(jobId));

			global::Net.Tortevik.DorneDex.Messages.Data.Job.JobDataInfo jobDataInfo;
			using (var handler = new ContextDatabaseHandler(serviceContext.Handler))
			{
				jobDataInfo = handler.Jobs.LoadJobDataInfo(jobId);
			}
			if (jobDataInfo == null)
				throw new InvalidOperationException($"The job is not found. JobId: {jobId}.");

			var jobInfo = jobDataInfo.ToJobInfo();
			var helper = new BackupFileNameHelper(ServerFeaturesFactory.GetServerFeatures(jobDataInfo.ServerType).GetBackupFileExtensionPatterns());
			var kinds = ToSqlBackupTypes(backupTypes);
			var found = new List<BackupFileNameHelper.BackupFileInfo>();

			foreach (var jobDestination in (jobInfo.Destinations ?? new global::Net.Tortevik.DorneDex.Job.Business.Common.Destination.JobDestinationData[0]).Where(x => x.Configuration != null))
			{
				try
				{
					using (var destination = jobDestination.Configuration.CreateDestination())
					{
						destination.Connection.Open();
						try
						{
							found.AddRange(destination.FileHandler.Search("*", DestinationItemType.File)
								.OfType<IDestinationFileInfo>()
								.Select(x => helper.GetBackupFileInfo(x.Name))
								.Where(x => x != null && (kinds == null || kinds.Contains(x.SqlBackupType))));
						}
						finally
						{
							destination.Connection.Close();
						}
					}
				}
				catch (Exception ex)
				{
					Log.Error(ex, "{0}. Failed to search the destination. JobId: \"{1}\"; Destination: \"{2}\".", nameof(SearchOnDestination), jobId, jobDestination.Configuration.Name);
				}
			}

			return new RestoreItemsSourceInfo
			{
				RestoreItemInfos = found
					.GroupBy(x => new { Name = x.ObjectName.ToUpperInvariant(), x.BackupAt, x.SqlBackupType })
					.Select(g => g.First())
					.OrderByDescending(x => x.BackupAt)
					.Select(x => new RestoreItemInfo { RestoreObjectName = x.ObjectName, TimeStamp = x.BackupAt })
					.ToArray()
			};
		}

		/// <summary>The kinds of backup files the desktop's backup types stand for; null for all.</summary>
		private static HashSet<SqlBackupType> ToSqlBackupTypes(BackupType[] backupTypes)
		{
			if (backupTypes == null || backupTypes.Length == 0)
				return null;
			var result = new HashSet<SqlBackupType>();
			foreach (var backupType in backupTypes)
			{
				switch (backupType)
				{
					case BackupType.Full:
						result.Add(SqlBackupType.Full);
						result.Add(SqlBackupType.FullCopy);
						break;
					case BackupType.Diff:
						result.Add(SqlBackupType.Diff);
						break;
					case BackupType.LogTran:
						result.Add(SqlBackupType.LogTran);
						result.Add(SqlBackupType.LogTranCopy);
						break;
					case BackupType.Inc:
						result.Add(SqlBackupType.Incremental);
						break;
					case BackupType.CopyOnly:
						result.Add(SqlBackupType.FullCopy);
						result.Add(SqlBackupType.LogTranCopy);
						break;
					case BackupType.File:
						result.Add(SqlBackupType.Folder);
						break;
				}
			}
			return result;
		}
	}
}
