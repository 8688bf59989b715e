/*
 * Chooses which backups may be deleted once a barrier date is given, keeping the backups that the
 * chain after the barrier depends on. Subclasses implement the searches over their own items. The
 * base class only decides which types and date ranges to ask for. Any failure gives an empty
 * selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;

namespace Net.Tortevik.DorneDex.Job.Business.Common.Cleanup.Selectors
{
	public abstract class SelectorBackupForCleanupBase<T> where T : ICleanupItem
	{
		/// <summary>
		/// Byte codes compared against ICleanupItem.BackupType; the selection logic below never
		/// uses Folder or Inc directly.
		/// </summary>
		public const byte Full = 1;
		public const byte Diff = 2;
		public const byte TranLog = 3;
		public const byte Folder = 4;
		public const byte Inc = 5;

		protected abstract IEnumerable<T> FindBackups(byte? backupType, DateTime? leftDate, DateTime? rightDate, bool ignoreFull);
		protected abstract T FindBackup(byte? backupType, DateTime? leftDate, DateTime? rightDate, bool orderAsc);

		protected abstract IEnumerable<T> FindFolderBackup(DateTime? leftDate, DateTime? rightDate);

		public IEnumerable<T> GetFolderBackupForCleanup(DateTime barierDate)
		{
			return FindFolderBackup(leftDate: null, rightDate: barierDate);
		}

		public IEnumerable<T> GetBackupForCleanup(DateTime barierDate, bool ignoreFull)
		{
			var log = Log;
			log.Debug("{0}. Begin. Barier date: \"{1}\"; IgnoreFull: \"{2}\".", nameof(GetBackupForCleanup), barierDate, ignoreFull);
			IEnumerable<T> result = null;
			try
			{
				// The earliest backup on or after the barrier, as the subclass bounds it, is the
				// anchor; if there is none, nothing is selected.
				var backupItem = FindBackup(backupType: null, leftDate: barierDate, rightDate: null, orderAsc: true);
				if (backupItem != null)
				{
					switch (backupItem.BackupType)
					{
						// A full backup depends on nothing earlier, so everything before it is
						// selected.
						case Full:
							result = FindBackups(backupType: null, leftDate: null, rightDate: backupItem.BackupAt, ignoreFull: ignoreFull);
							break;
						// A diff needs its earlier full. Items between that full and the diff are
						// selected, along with items before the full, but not the full itself.
						// Example: full on day 1, log on day 2, diff anchor on day 5 selects the
						// day-2 log and keeps the day-1 full.
						case Diff:
							var fullBackup = FindBackup(Full, null, backupItem.BackupAt, orderAsc: false);
							if (fullBackup != null)
							{
								result = FindBackups(backupType: null, leftDate: fullBackup.BackupAt, rightDate: backupItem.BackupAt, ignoreFull: ignoreFull)
									.Union(FindBackups(backupType: null, leftDate: null, rightDate: fullBackup.BackupAt, ignoreFull: ignoreFull));
							}
							else
							{
								result = FindBackups(backupType: null, leftDate: null, rightDate: backupItem.BackupAt, ignoreFull: ignoreFull);
							}
							break;
						// For a log or incremental anchor, the newest earlier full and diff decide
						// what is selected. If the full is newer than the diff, or there is no
						// diff, everything before that full is selected. Otherwise the full and
						// the diff are kept, and items between them or before the full are
						// selected. Example: full day 1, diff day 3, log anchor day 4 keeps days
						// 1, 3 and 4.
						default:
							var nextFull = FindBackup(backupType: Full, leftDate: null, rightDate: backupItem.BackupAt, orderAsc: false);
							var nextDiff = FindBackup(backupType: Diff, leftDate: null, rightDate: backupItem.BackupAt, orderAsc: false);
							if (nextFull != null)
							{
								if (nextDiff == null || nextFull.BackupAt > nextDiff.BackupAt)
								{ //обрезаем логи по время полной копии
									result = FindBackups(backupType: null, leftDate: null, rightDate: nextFull.BackupAt, ignoreFull: ignoreFull);
								}
								else
								{ //обрезаем все, что произошло до полного и дифер. бэкапов
									result = FindBackups(backupType: null, leftDate: nextFull.BackupAt, rightDate: nextDiff.BackupAt, ignoreFull: ignoreFull)
										.Union(FindBackups(backupType: null, leftDate: null, rightDate: nextFull.BackupAt, ignoreFull: ignoreFull));
								}
							}
							else
							{
								// With no earlier full, everything before the anchor is selected,
								// including any earlier diffs.
								result = FindBackups(backupType: null, leftDate: null, rightDate: backupItem.BackupAt, ignoreFull: ignoreFull);
							}
							break;
					}
				}
			}
			catch (Exception ex)
			{
				// Errors thrown while building the selection are logged, and the method returns an
				// empty sequence instead of null.
				log.Error(ex, nameof(GetBackupForCleanup));
			}
			var res = result ?? Enumerable.Empty<T>();
			log.Debug("{0}. Return: \"{1}\".", nameof(GetBackupForCleanup), res);
			return res;
		}

		private static Logger Log => LogManager.GetCurrentClassLogger();
	}
}
