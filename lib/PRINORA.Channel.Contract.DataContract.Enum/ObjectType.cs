using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.Enum
{
	/// <summary>
	/// What a backed-up object is; the numbers are those of the service's backup log
	/// (Net.Tortevik.DorneDex.Log.Backup.ObjectType), so one is cast to the other.
	/// </summary>
	[DataContract]
	public enum ObjectType : byte
	{
		[EnumMember]
		Unknown = 0,

		[EnumMember]
		DatabaseFull = 1,

		[EnumMember]
		DatabaseDifferential = 2,

		[EnumMember]
		DatabaseLog = 3,

		[EnumMember]
		FolderFull = 4,

		[EnumMember]
		DatabaseInc = 5,

		[EnumMember]
		DatabaseFullCopyOnly = 6,

		[EnumMember]
		DatabaseLogCopyOnly = 7,

		[EnumMember]
		DatabaseFilegroup = 8
	}
}
