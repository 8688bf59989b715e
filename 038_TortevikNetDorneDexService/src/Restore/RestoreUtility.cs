/*
 * Builds the ordered chain of backups needed to restore one backup object. GetBackupsForRestore
 * looks up the object and its backup in the routines database and picks an enumerator by the SQL
 * backup type. Each enumerator yields the base full backup, then any intermediate backups found by
 * time range, then the requested backup. The chain is then trimmed so each backup lists only
 * entries for the requested object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Net.Tortevik.DorneDex.Context.Context.Data;
using Net.Tortevik.DorneDex.Job.Business.Common.Job;
using Net.Tortevik.DorneDex.Log.Trace;
using NLog;
using Tortevik.Net.DorneDex.Service.Context;
using Client = Net.Tortevik.Client;

namespace Tortevik.Net.DorneDex.Service.Restore
{
	internal static class RestoreUtility
	{
		#region Private Properties

		/// <summary>
		/// Fetches the logger anew on each access, which is why the method keeps it in a local.
		/// </summary>
		private static Logger Logger => LogManager.GetCurrentClassLogger();
		
		#endregion

		#region Internal Methods

		internal static BackupInfo[] GetBackupsForRestore(long backupObjectId, ServiceContext context)
		{
			var logger = Logger;

			logger.Debug("{0}. Begin. BackupObjectId: \"{1}\".", nameof(GetBackupsForRestore), backupObjectId);

			BackupInfo[] backups;

			using (var dbHandler = new RoutinesDatabaseHandler(context.Handler))
			{
				// The id is first looked up through the single-argument BackupObjectId. Only when
				// that finds nothing is it tried again as the second argument, with zero as the
				// first.
				var objects = dbHandler.LoadBackupObjectInfos(new global::Net.Tortevik.Client.Common.SyncToGlobalDB.BackupObjectId(backupObjectId));
				if (!objects.Any())
					objects = dbHandler.LoadBackupObjectInfos(new global::Net.Tortevik.Client.Common.SyncToGlobalDB.BackupObjectId(0, backupObjectId));

				var backupObject = objects.FirstOrDefault();

				// Covers both no matching object and an object without a backup id; either way an
				// empty array is returned instead of an exception.
				if (backupObject?.BackupId != null)
				{
					var objectName = backupObject.OriginalObjectName;
					var backup = dbHandler.GetBackupItem(backupObject.BackupId.Value);

					var backupType = new DbSqlBackupType(backupObject.ObjectType, false).BackupType;

					logger.Debug("{0}. Enumerate backups. BackupType: \"{1}\".", nameof(GetBackupsForRestore), backupType);

					IEnumerable<BackupInfo> enumerable;

					switch (backupType)
					{
						case SqlBackupType.Full:
						case SqlBackupType.FullCopy:

							enumerable = EnumerateForFullBackup(backup);

							break;

						case SqlBackupType.Diff:

							enumerable = EnumerateForDiffBackup(dbHandler, backup, objectName);

							break;

						case SqlBackupType.LogTran:
						case SqlBackupType.LogTranCopy:

							enumerable = EnumerateForLogTranBackup(dbHandler, backup, objectName);

							break;

						case SqlBackupType.Incremental:

							enumerable = EnumerateForIncBackup(dbHandler, backup, objectName);

							break;

						default: throw new ArgumentOutOfRangeException(nameof(backupType), backupType, @"Backup type is not supported. Class: RestoreUtility.");
					}

					// The enumerators are lazy iterators, so their database queries, and any "Full
					// backup not found" exception, run here during ToArray. Materializing inside
					// the using block keeps dbHandler undisposed while they run.
					backups = enumerable.Select(info =>
						{
							// This overwrites the arrays on the loaded BackupInfo objects. Objects
							// are kept only with the same original name and destination as the
							// requested object, and results only with the same name.
							info.BackupObjects = info.BackupObjects
								.Where(objectInfo => objectInfo.OriginalObjectName == objectName && Equals(objectInfo.DestinationId, backupObject.DestinationId))
								.ToArray();

							info.BackupObjectResults = info.BackupObjectResults
								.Where(resultInfo => resultInfo.OriginalObjectName == objectName)
								.ToArray();
							
							return info;
						})
						.ToArray();
				}
				else
				{
					logger.Debug("{0}. Backup id not found.", nameof(GetBackupsForRestore));

					backups = Array.Empty<BackupInfo>();
				}
			}

			logger.Debug("{0}. Return: \"{1}\". Length: \"{2}\".", nameof(GetBackupsForRestore), backups, backups.Length);

			return backups;
		}
		
		#endregion

		#region Private Methods

		/// <summary>
		/// A full or copy-only full backup restores on its own, so the chain is just that backup.
		/// </summary>
		private static IEnumerable<BackupInfo> EnumerateForFullBackup(BackupInfo backup)
		{
			yield return backup;
		}
		
		private static IEnumerable<BackupInfo> EnumerateForDiffBackup(RoutinesDatabaseHandler dbHandler, BackupInfo backup, string objectName)
		{
			// The full backup is searched for in the same job and object from DateTime.MinValue up
			// to the diff's start time; without one the chain cannot be built and the method
			// throws.
			var fullBackup = dbHandler.FindBackupItem(backup.JobId, new DbSqlBackupType(SqlBackupType.Full), objectName, DateTime.MinValue, backup.StartTime, 1).FirstOrDefault() ?? throw new InvalidOperationException("Full backup not found.");

			yield return fullBackup;

			yield return backup;
		}

		private static IEnumerable<BackupInfo> EnumerateForLogTranBackup(RoutinesDatabaseHandler dbHandler, BackupInfo backup, string objectName)
		{
			var fullBackup = dbHandler.FindBackupItem(backup.JobId, new DbSqlBackupType(SqlBackupType.Full), objectName, DateTime.MinValue, backup.StartTime, 1).FirstOrDefault() ?? throw new InvalidOperationException("Full backup not found.");

			// The diff is searched only between the full backup's end and the requested backup's
			// start, so a diff taken before that full is never used.
			var diffBackup = dbHandler.FindBackupItem(backup.JobId, new DbSqlBackupType(SqlBackupType.Diff), objectName, fullBackup.EndTime, backup.StartTime, 1).FirstOrDefault();

			// Example: the full ends at 01:00 and the requested log backup starts at 05:00. With a
			// diff ending at 03:00, log backups are searched from 03:00 to 05:00; with no diff,
			// from 01:00 to 05:00.
			var tranLogStartTime = diffBackup?.EndTime ?? fullBackup.EndTime;

			var tranLogBackups = dbHandler.FindBackupItem(backup.JobId, new DbSqlBackupType(SqlBackupType.LogTran), objectName, tranLogStartTime, backup.StartTime, int.MaxValue);

			yield return fullBackup;

			if (diffBackup != null)
				yield return diffBackup;

			foreach (var tranLogBackup in tranLogBackups)
				yield return tranLogBackup;

			yield return backup;
		}

		private static IEnumerable<BackupInfo> EnumerateForIncBackup(RoutinesDatabaseHandler dbHandler, BackupInfo backup, string objectName)
		{
			var fullBackup = dbHandler.FindBackupItem(backup.JobId, new DbSqlBackupType(SqlBackupType.Full), objectName, DateTime.MinValue, backup.StartTime, 1).FirstOrDefault() ?? throw new InvalidOperationException("Full backup not found.");

			// Unlike the log chain, incrementals are searched from the full backup's start time,
			// not its end, up to the requested backup's start.
			var incBackups = dbHandler.FindBackupItem(backup.JobId, new DbSqlBackupType(SqlBackupType.Incremental), objectName, fullBackup.StartTime, backup.StartTime, int.MaxValue);

			yield return fullBackup;

			foreach (var incBackup in incBackups)
				yield return incBackup;

			// The requested backup always comes last, after the full backup and every incremental
			// found.
			yield return backup;
		}
		
		#endregion
	}
}
