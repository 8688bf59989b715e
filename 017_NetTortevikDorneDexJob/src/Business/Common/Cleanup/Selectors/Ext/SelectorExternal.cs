using System;
using Net.Tortevik.DorneDex.Job.Business.Common.Job;

namespace Net.Tortevik.DorneDex.Job.Business.Common.Cleanup.Selectors.Ext
{
	public static class SelectorExternal
	{
		/// <summary>
		/// Copy-only variants map to their base code, so the selectors treat FullCopy as Full and
		/// LogTranCopy as TranLog. Unmapped values throw.
		/// </summary>
		public static byte ToByte(this SqlBackupType backupType)
		{
			switch (backupType)
			{
				case SqlBackupType.Full:
				case SqlBackupType.FullCopy:
					return SelectorBackupForCleanupBase<ICleanupItem>.Full;
				case SqlBackupType.Diff:
					return SelectorBackupForCleanupBase<ICleanupItem>.Diff;
				case SqlBackupType.LogTran:
				case SqlBackupType.LogTranCopy:
					return SelectorBackupForCleanupBase<ICleanupItem>.TranLog;
				case SqlBackupType.Incremental:
					return SelectorBackupForCleanupBase<ICleanupItem>.Inc;
				default:
					throw new ArgumentOutOfRangeException(nameof(backupType), backupType, $"Can't get byte value for the backup type. Class: \"{nameof(SelectorExternal)}\".");
			}
		}
	}
}
