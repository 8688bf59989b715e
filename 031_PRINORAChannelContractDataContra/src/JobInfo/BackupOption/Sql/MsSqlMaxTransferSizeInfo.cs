/*
 * Enumerates SQL Server backup maximum transfer sizes: Default at zero, then doubling steps from
 * 64 KB to 4 MB.
 */
using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption.Sql
{
	[DataContract]
	public enum MsSqlMaxTransferSizeInfo : byte
	{
		[EnumMember]
		Default = 0,

		[EnumMember]
		Kb64 = 1,

		[EnumMember]
		Kb128 = 2,

		[EnumMember]
		Kb256 = 3,

		[EnumMember]
		Kb512 = 4,

		[EnumMember]
		Mb1 = 5,

		[EnumMember]
		Mb2 = 6,

		[EnumMember]
		Mb4 = 7
	}
}
