using System.Runtime.Serialization;

namespace Net.Tortevik.DorneDex.Log.Routines
{
	/// <summary>
	/// No member equals 0, so a default-initialized value is not a named member and cannot be
	/// serialized as one. Set it before sending.
	/// </summary>
	[DataContract]
	public enum LocalBackupFileType
	{
		[EnumMember]
		BackupFile		= 1,

		[EnumMember]
		ArchiveFile		= 2,

		[EnumMember]
		TemporaryFolder = 3,

		// Kinds of local file the restore and download steps leave behind.
		[EnumMember]
		File = 4,

		[EnumMember]
		Encrypted = 5,

		[EnumMember]
		Decrypted = 6,

		[EnumMember]
		DownloadedFile = 7,

		[EnumMember]
		RestoringFile = 8,

		[EnumMember]
		RestoringFileWithoutArchive = 9,

		/// <summary>The restore folder shared by jobs; cleanup does not delete it as a job's temporary folder.</summary>
		[EnumMember]
		CommonRestoreFolder = 10,

		TempFolder = TemporaryFolder
	}
}
