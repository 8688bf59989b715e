using System;
using System.Collections.Generic;
using System.Linq;
using Net.Tortevik.DorneDex.Job.Business.Common.Job;

namespace Net.Tortevik.DorneDex.Job.Business.Common.Cleanup.Selectors
{
	[Obsolete]
	public class SelectorBackupForCleanupByFileName : SelectorBackupForCleanupBase<CleanupDestinationItem>
	{
		readonly IEnumerable<CleanupDestinationItem> _allItems;

		public SelectorBackupForCleanupByFileName(IEnumerable<CleanupDestinationItem> allItems)
		{
			_allItems = allItems;
		}

		/// <summary>
		/// Both bounds are exclusive, so the anchor backup at leftDate or rightDate is never
		/// returned. With no type given, ignoreFull keeps full and copy-only full backups out.
		/// </summary>
		protected override IEnumerable<CleanupDestinationItem> FindBackups(byte? backupType, DateTime? leftDate, DateTime? rightDate, bool ignoreFull)
		{
			return _allItems.Where(item => ((backupType != null
											 ? item.BackupType == backupType.Value
											 : !(ignoreFull && (item.BackupType == Full || item.SqlBackupType == SqlBackupType.FullCopy))) //кроме Full, если это не указано явным образом

											&& item.BackupAt > (leftDate ?? DateTime.MinValue)
											&& item.BackupAt < (rightDate ?? DateTime.MaxValue)));
		}

		/// <summary>
		/// Ascending order gives the earliest match after leftDate. Descending order gives the
		/// latest match before rightDate.
		/// </summary>
		protected override CleanupDestinationItem FindBackup(byte? backupType, DateTime? leftDate, DateTime? rightDate, bool orderAsc)
		{
			var baseItems = orderAsc
						? _allItems.OrderBy(x => x.BackupAt)
						: _allItems.OrderByDescending(x => x.BackupAt);

			return baseItems.FirstOrDefault(x => (backupType == null || x.BackupType == backupType.Value)
											&& x.BackupAt > (leftDate ?? DateTime.MinValue)
											&& x.BackupAt < (rightDate ?? DateTime.MaxValue));
		}

		/// <summary>
		/// Returns every item in the range regardless of type.
		/// </summary>
		protected override IEnumerable<CleanupDestinationItem> FindFolderBackup(DateTime? leftDate, DateTime? rightDate)
		{
			return _allItems.Where(item => item.BackupAt > (leftDate ?? DateTime.MinValue)
										&& item.BackupAt < (rightDate ?? DateTime.MaxValue));
		}
	}
}
