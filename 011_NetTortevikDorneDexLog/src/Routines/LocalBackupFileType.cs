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
		TemporaryFolder = 3
	}
}
