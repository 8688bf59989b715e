namespace Net.Tortevik.DorneDex.Log.Restore.Ext
{
	/// <summary>
	/// Byte copies of Log.Restore.RestoreStatus, values 0–10. Any new status must be added in both
	/// places with the same number.
	/// </summary>
	public static class RestoreStatusExt
	{
		/// <summary>The restore backup has been created.</summary>
        public const byte CreatedRestoreStatusId                     = (byte)0;

		/// <summary>The restore backup downloading.</summary>
		public const byte DownloadingRestoreStatusId                 = (byte)1;

		/// <summary>The restore backup has been downloaded.</summary>
		public const byte DownloadedRestoreStatusId                  = (byte)2;

		/// <summary>The restore backup has been downloaded and is uncompressing now.</summary> 
        public const byte UncompressingRestoreStatusId               = (byte)3;

		/// <summary>The restore backup has been uncompressed.</summary>
        public const byte UncompressedRestoreStatusId                = (byte)4;

		/// <summary>The database is being restored.</summary>
        public const byte RestoringRestoreStatusId                   = (byte)5;

		/// <summary>The database has been restored.</summary>
        public const byte RestoredRestoreStatusId                    = (byte)6;

		/// <summary>The restore has failed.</summary>
        public const byte FailedRestoreStatusId                      = (byte)7;

		/// <summary>The restore has been cancelled.</summary>
        public const byte CancelledRestoreStatusId                   = (byte)8;

		/// <summary>The scripts before restore are executing.</summary>
        public const byte BeforeRestoreScriptsExecutingRestoreStatusId= (byte)9;

		/// <summary>The scripts after restore are executing.</summary>
        public const byte AfterRestoreScriptsExecutingRestoreStatusId = (byte)10;

    }
}
