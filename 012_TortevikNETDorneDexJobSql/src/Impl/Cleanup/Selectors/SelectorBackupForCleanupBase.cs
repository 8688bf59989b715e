/*
 * Picks backups older than a barrier date, setting the cutoff by the kind of backup the lookups
 * return. Subclasses supply the queries, and GetBackupForCleanup only combines their results by
 * type code. The byte constants here are the codes that ToByte produces.
 */
namespace Tortevik.NET.DorneDex.Job.Sql.Impl.Cleanup.Selectors
{
	#region using...

	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Reflection;

	using global::Net.Tortevik.DorneDex.Job.Business.Common.Cleanup.Selectors;
	using NLog;

	#endregion

	public abstract class SelectorBackupForCleanupBase<T> where T : ICleanupItem
	{
		#region public constants...

		public const byte Full = 1;

		public const byte Diff = 2;

		public const byte TranLog = 3;

		public const byte Folder = 4;

		#endregion

		#region public methods...

		public IEnumerable<T> GetFolderBackupForCleanup(DateTime barierDate)
		{
			return FindFolderBackup(null, barierDate);
		}

		public IEnumerable<T> GetBackupForCleanup(DateTime barierDate, bool ignoreFull)
		{
			Log.Debug("{0}. Barier date: \"{1}\"; IgnoreFull: \"{2}\"", MethodBase.GetCurrentMethod().Name, barierDate, ignoreFull);

			IEnumerable<T> res = null;
			try
			{
				// lb sets the cutoff. For a full, everything up to its time is taken. For a diff,
				// the range from the full before the barrier up to the barrier is taken, plus
				// everything up to that full. For a log, everything up to that full is taken,
				// extended to the latest diff before the barrier when that diff is newer than the
				// full.
				var lb = FindBackup(null, barierDate, null, true);
				if (lb != null)
				{
					if (lb.BackupType == Full)
						res = FindBackups(null, null, lb.BackupAt, ignoreFull);
					else if (lb.BackupType == Diff)
					{
						var ld = FindBackup(Full, null, barierDate, false);
						if (ld != null)
						{
							var sel = FindBackups(null, ld.BackupAt, barierDate, ignoreFull);
							var sel1 = FindBackups(null, null, ld.BackupAt, ignoreFull);
							res = sel.Union(sel1).ToArray(); ;
						}
					}
					else
					{
						var ld = FindBackup(Full, null, barierDate, false);
						var diff = FindBackup(Diff, null, barierDate, false);
						if (ld != null)
						{
							if (diff == null || ld.BackupAt > diff.BackupAt)
								res = FindBackups(null, null, ld.BackupAt, ignoreFull);
							else
							{
								var sel1 = FindBackups(null, ld.BackupAt, diff.BackupAt, ignoreFull);
								var sel2 = FindBackups(null, null, ld.BackupAt, ignoreFull);
								res = sel1.Union(sel2).ToArray(); 
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				Log.Error(ex, MethodBase.GetCurrentMethod().Name);
			}
			// Errors are logged and an empty list is returned instead. A missing full under a diff
			// or log also leaves res null, which also gives an empty list.
			return res ?? new List<T>();
		}

		#endregion

		#region Protected methods...

		protected abstract IEnumerable<T> FindBackups(byte? backupType, DateTime? leftDate, DateTime? rightDate, bool ignoreFull);

		protected abstract T FindBackup(byte? backupType, DateTime? leftDate, DateTime? rightDate, bool direction);

		protected abstract IEnumerable<T> FindFolderBackup(DateTime? leftDate, DateTime? rightDate);

		#endregion

		#region Private properties...

		private static Logger Log { get { return LogManager.GetCurrentClassLogger(); } }

		#endregion
	}
}
