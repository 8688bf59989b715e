namespace Net.Tortevik.DorneDex.Log.Restore.Ext
{
	/// <summary>
	/// Byte copies of the RestoreBackupStatus values 0–3. The enum itself is int-based. A new enum
	/// member needs a matching constant here.
	/// </summary>
	public static class RestoreBackupStatusExt
	{
		/// <summary>The restore backup has been created.</summary>
        public const byte CreatedRestoreBackupStatusId      = (byte)0;

		/// <summary>The restore backup has downloading.</summary>
		public const byte DownloadingRestoreBackupStatusId  = (byte)1;

		/// <summary>The restore backup has been Downloaded.</summary>
		public const byte DownloadedRestoreBackupStatusId   = (byte)2;

		/// <summary>The restore backup has failed.</summary> 
        public const byte FailedRestoreBackupStatusId       = (byte)3;
	}
}
