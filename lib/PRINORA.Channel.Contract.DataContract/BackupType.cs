using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract
{
	/// <summary>
	/// The kind of a backup as the desktop apps show it (the service's one-letter kinds: F, D, L, i).
	/// </summary>
	[DataContract]
	public enum BackupType
	{
		[EnumMember]
		Unknown = 0,

		[EnumMember]
		Full = 1,

		[EnumMember]
		Diff = 2,

		[EnumMember]
		LogTran = 3,

		[EnumMember]
		Inc = 4,

		[EnumMember]
		CopyOnly = 5,

		[EnumMember]
		File = 6
	}
}
