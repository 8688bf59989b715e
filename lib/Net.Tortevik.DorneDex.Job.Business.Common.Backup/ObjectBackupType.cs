namespace Net.Tortevik.DorneDex.Job.Business.Common.Backup
{
	/// <summary>The byte values of <see cref="BackupType"/>, as stored in an IBackupObjectType.</summary>
	public static class ObjectBackupType
	{
		public const byte FULL = (byte)BackupType.Full;
		public const byte DIFF = (byte)BackupType.Diff;
		public const byte TRANSACTIONLOG = (byte)BackupType.Tran;
		public const byte FOLDER = (byte)BackupType.Folder;
		public const byte INC = (byte)BackupType.Inc;
	}
}
