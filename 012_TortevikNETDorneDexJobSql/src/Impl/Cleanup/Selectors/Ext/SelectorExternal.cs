namespace Tortevik.NET.DorneDex.Job.Sql.Impl.Cleanup.Selectors.Ext
{
	#region using...

	using System.ComponentModel;
	using global::Net.Tortevik.DorneDex.Job.Business.Common.Job;
	using global::Net.Tortevik.DorneDex.Job.Business.Common.Cleanup.Selectors;
	using global::Net.Tortevik.DorneDex.Log.Backup;

	#endregion

	public static class SelectorExternal
	{
		/// <summary>
		/// Log and log copy share one code, so log copies count as chain members during cleanup. A
		/// copy-only full is no base of later diffs and logs: it takes the code the service records
		/// it under, so cleanup does not take it for the full they need.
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
				default:
					throw new InvalidEnumArgumentException("backupType", (byte)backupType, typeof(SqlBackupType));
			}
		}

	}
}
