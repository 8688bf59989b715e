using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption.Sql
{
	/// <summary>
	/// What a differential or log backup does when the chain back to its full backup is broken:
	/// warn, fail, or make a full backup instead. Numbers as the service's BrokenChainBehavior.
	/// </summary>
	[DataContract]
	public enum BrokenChainBehavior : byte
	{
		[EnumMember]
		Warning = 0,

		[EnumMember]
		Error = 1,

		[EnumMember]
		MakeFull = 2
	}
}
