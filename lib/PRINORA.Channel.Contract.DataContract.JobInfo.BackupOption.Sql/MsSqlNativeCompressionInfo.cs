using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption.Sql
{
	/// <summary>
	/// SQL Server's own backup compression: the server's default, WITH COMPRESSION, or
	/// WITH NO_COMPRESSION. Numbers as the service's NativeBackupCompression.
	/// </summary>
	[DataContract]
	public enum MsSqlNativeCompressionInfo : byte
	{
		[EnumMember]
		Default = 0,

		[EnumMember]
		Compress = 1,

		[EnumMember]
		DontCompress = 2
	}
}
