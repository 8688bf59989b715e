/*
 * Enumerates SQL Server backup block sizes as byte-backed members: Default at zero, then powers of
 * two from 512 to 65536 bytes.
 */
using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption.Sql
{
	[DataContract]
	public enum MsSqlBlockSizeInfo : byte
	{
		[EnumMember]
		Default = 0,

		[EnumMember]
		Bytes512 = 1,

		[EnumMember]
		Bytes1024 = 2,

		[EnumMember]
		Bytes2048 = 3,

		[EnumMember]
		Bytes4096 = 4,

		[EnumMember]
		Bytes8192 = 5,

		[EnumMember]
		Bytes16384 = 6,

		[EnumMember]
		Bytes32768 = 7,

		[EnumMember]
		Bytes65536 = 8
	}
}
