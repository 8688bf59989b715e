using System;
using Net.Tortevik.DorneDex.Job.Business.Common.Job;
using Net.Tortevik.DorneDex.Log.Backup;

namespace Net.Tortevik.DorneDex.Job.Business.Common.Cleanup.Selectors.Ext
{
	public static class SelectorExternal
	{
		/// <summary>
		/// LogTranCopy maps to its base code, so the selectors treat it as TranLog. FullCopy, which no
		/// later diff or log is based on, takes the code the service records it under, so it is not
		/// taken for Full. Unmapped values throw.
		/// </summary>
		public static byte ToByte(this SqlBackupType backupType)
		{
			switch (backupType)
			{
				case SqlBackupType.Full:
					return SelectorBackupForCleanupBase<ICleanupItem>.Full;
				case SqlBackupType.FullCopy:
					return (byte)ObjectType.DatabaseFullCopyOnlyBackup;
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
