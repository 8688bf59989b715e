namespace Tortevik.NET.DorneDex.Job.Sql.Impl.Cleanup.Selectors.Ext
{
	#region using...

	using System.ComponentModel;
	using global::Net.Tortevik.DorneDex.Job.Business.Common.Job;
	using global::Net.Tortevik.DorneDex.Job.Business.Common.Cleanup.Selectors;

	#endregion

	public static class SelectorExternal
	{
		/// <summary>
		/// Full and full copy share one code, as do log and log copy, so copies count as chain
		/// members during cleanup.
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
				default:
					throw new InvalidEnumArgumentException("backupType", (byte)backupType, typeof(SqlBackupType));
			}
		}

	}
}
