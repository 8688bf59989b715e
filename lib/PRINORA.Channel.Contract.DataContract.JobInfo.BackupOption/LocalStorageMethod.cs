using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption
{
	/// <summary>
	/// How a job uses its local folder: back up every database and then send them all, or send
	/// each backup as soon as it is made. Numbers as the service's LocalStorageMethod.
	/// </summary>
	[DataContract]
	public enum LocalStorageMethod : byte
	{
		[EnumMember]
		BackupAllAndSend = 0,

		[EnumMember]
		BackupOneAndSend = 1
	}
}
