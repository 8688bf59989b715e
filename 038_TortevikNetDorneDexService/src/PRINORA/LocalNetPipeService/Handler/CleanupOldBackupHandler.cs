/*
 * Selects the backup records a cleanup request may delete, and returns them as an array, or null
 * when nothing was selected or the lookup failed. The job's destination configuration is read from
 * the context database and deserialized first, because its backup types set the selector's flags
 * and its GFS settings drive the final filter. Folder objects are selected only by the full-backup
 * keep period. Other objects combine full and incremental candidates. Records protected by enabled
 * GFS tiers are removed last.
 */
namespace Tortevik.Net.DorneDex.Service.PRINORA.LocalNetPipeService.Handler
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Linq;

	using global::Net.Tortevik.DorneDex.Client.Resources.Data;
	using global::Net.Tortevik.DorneDex.Context.Context.Data;
	using global::Net.Tortevik.DorneDex.Destination.Core;
	using global::Net.Tortevik.DorneDex.Job.Business.Common.Cleanup;
	using global::Net.Tortevik.DorneDex.Log.Backup;
	using global::Net.Tortevik.DorneDex.Log.Defs;
	using global::Net.Tortevik.DorneDex.Log.Trace;
	using global::Net.Tortevik.DorneDex.Messages.Data.Destination;
	using global::Net.Tortevik.DorneDex.Messages.Data.Job;
	using global::Net.Tortevik.DorneDex.Provider.Context;
	using global::Net.Tortevik.DorneDex.Tools;

	using NLog;

	using Tortevik.Net.DorneDex.Service.Context;

	using global::DorneDex.Destination.Provider.Data;
	using ProductInfo = global::Net.Tortevik.DorneDex.Provider.Context.ProductInfo;
	using BackupObjectType = global::Net.Tortevik.DorneDex.Log.Backup.BackupObjectType;

	public static class CleanupOldBackupHandler
	{
		#region Methods/Functions

		/// <summary>
		/// Returns null rather than an empty array in two cases: when no keep period applies to the
		/// object type (for example a folder cleanup with KeepFullBackups unset), or when any step
		/// throws.
		/// </summary>
		public static BackupObjectInfo[] GetBackupObjectForCleanUp(ServiceContext serviceContext, CleanupInfo cleanupInfo)
		{
			var log = Log;
			log.Debug("{0}. Begin. CleanupInfo: \"{1}\".", nameof(GetBackupObjectForCleanUp), cleanupInfo);

			BackupObjectInfo[] backupObjectInfos = null;
			try
			{
				// Stays null when no job-destination row or destination record exists; then both
				// selector flags below are false and the GFS filter is skipped.
				IJobDestinationInfo jobDestinationInfo = null;
				using (var dataHandler = new ContextDatabaseHandler(serviceContext.Handler))
				{
					var jobDestinationDataInfos = dataHandler.Jobs.LoadJobDestinationDataInfos(cleanupInfo.JobId, cleanupInfo.DestinationId);
					// Only the configuration of the first loaded row is used.
					var jobDestinationDataInfo = jobDestinationDataInfos.Select(x => x.Configuration).FirstOrDefault();
					if (jobDestinationDataInfo != null)
					{
						var destinationDataInfo = dataHandler.Destinations.LoadDestinationShortDataInfo(cleanupInfo.DestinationId);
						if (destinationDataInfo != null)
						{
							using (var dataSerializer = new XDataSerializer(true))
							{
								jobDestinationInfo = dataSerializer.LoadDestinationDataInfo(destinationDataInfo.DestinationType, jobDestinationDataInfo);
							}
						}
					}
				}

				if (cleanupInfo.BackupObjectType == BackupObjectType.Folder)
				{
					if (cleanupInfo.KeepFullBackups != null)
					{
						var finderBackupForCleanupByDb = new SelectorBackupForCleanupByDb(
							serviceContext,
							false,
							false,
							cleanupInfo.JobId,
							cleanupInfo.DestinationId,
							cleanupInfo.ObjectName,
							cleanupInfo.BinLogObjectName);
						// The cutoff is local now minus the keep period, converted to UTC: with
						// KeepFullBackups of 2 days it is 172800 seconds before now.
						var fullBackupForCleanup = finderBackupForCleanupByDb
							.GetFolderBackupForCleanup(DateTime.Now.AddSeconds(0 - cleanupInfo.KeepFullBackups.Value.TotalSeconds).ToUniversalTime());
						backupObjectInfos = fullBackupForCleanup.Select(item => item.BackupObjectInfo).ToArray();
					}
				}
				else
				{
					// needFindFull is true only when the configuration loaded and lists no Full
					// type; ignoreFull is true only when it loaded and lists no Diff type.
					var needFindFull = jobDestinationInfo != null && jobDestinationInfo.BackupTypes.FirstOrDefault(type => type.BackupType == Full) == null;
					var ignoreFull = jobDestinationInfo != null && jobDestinationInfo.BackupTypes.FirstOrDefault(type => type.BackupType == Diff) == null;
					var finderBackupForCleanupByDb2 = new SelectorBackupForCleanupByDb(
						serviceContext,
						needFindFull,
						ignoreFull,
						cleanupInfo.JobId,
						cleanupInfo.DestinationId,
						cleanupInfo.ObjectName,
						cleanupInfo.BinLogObjectName);

					if (cleanupInfo.KeepFullBackups != null)
					{
						var fullToDelete = finderBackupForCleanupByDb2
							.GetBackupForCleanup(DateTime.Now.AddSeconds(0 - cleanupInfo.KeepFullBackups.Value.TotalSeconds).ToUniversalTime(), false);

						backupObjectInfos = fullToDelete.Select(item => item.BackupObjectInfo).ToArray();
					}

					if (cleanupInfo.KeepIncBackups != null)
					{
						var incBackupsToDelete = finderBackupForCleanupByDb2
							.GetBackupForCleanup(DateTime.Now.AddSeconds(0 - cleanupInfo.KeepIncBackups.Value.TotalSeconds).ToUniversalTime(), true)
							.Select(item => item.BackupObjectInfo).ToArray();
						// If KeepFullBackups was unset the array is still null, so the incremental
						// list is used alone. Otherwise incremental records whose Id is already
						// present are dropped before the union, so each object appears once.
						backupObjectInfos = backupObjectInfos?.Union(incBackupsToDelete.Where(info => !backupObjectInfos.Any(objectInfo => objectInfo.Id == info.Id))).ToArray()
											?? incBackupsToDelete;
					}
				}

				{
					var gfsKeepInfo = jobDestinationInfo?.GfsKeepInfo;
					// GFS filtering runs only for a non-empty selection and a loaded configuration
					// with at least one tier enabled.
					if ((backupObjectInfos?.Length ?? 0) != 0 && gfsKeepInfo?.IsAnyTierEnabled == true)
					{
						IEnumerable<BackupObjectInfoCleanupItem> gfsCleanupItems = backupObjectInfos
							.Select(info => new BackupObjectInfoCleanupItem(info));

						// ExceptProtected is given the current local time, and its result replaces
						// the selection, so only the items it returns stay deletable.
						backupObjectInfos = GfsRetentionHelper
							.ExceptProtected(gfsCleanupItems, gfsKeepInfo, DateTime.Now)
							.Select(item => item.BackupObjectInfo)
							.ToArray();
					}
				}
			}
			catch (Exception exception)
			{
				log.Error(exception, nameof(GetBackupObjectForCleanUp));
				// The failure is logged and also written to the Windows event log under the
				// SelectFolderError event id.
				backupObjectInfos = null;

				EventLog.WriteEntry(
					ProductInfo.ProductProvider.EnvironmentInfo.EventLogSource,
					string.Format(Strings.Job_FailedFindRecordForCleanUpMessage, cleanupInfo.ObjectName) + Environment.NewLine + exception.GetFullMessage(),
					EventLogEntryType.Error,
					(int)JobEvent.SelectFolderError);
			}

			log.Debug("{0}. Return: \"{1}\".", nameof(GetBackupObjectForCleanUp), backupObjectInfos);
			return backupObjectInfos;
		}

		#endregion

		#region Constants

		/// <summary>
		/// Backup type codes matched against the configuration's BackupTypes; codes 1 to 3 are the
		/// ones ToBackupType maps to letters.
		/// </summary>
		private const byte Full = 1;

		private const byte Diff = 2;

		private const byte TranLog = 3;

		private const byte Folder = 4;

		private const byte Script = 5;

		#endregion

		/// <summary>
		/// Gets the logger.
		/// </summary>
		/// <value>
		/// The logger.
		/// </value>
		private static Logger Log
		{
			get
			{
				// A logger is looked up on every access, so the method reads it once into a local.
				return LogManager.GetCurrentClassLogger();
			}
		}
	}
}
