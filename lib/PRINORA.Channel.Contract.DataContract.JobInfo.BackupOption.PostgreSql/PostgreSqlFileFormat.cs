using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption.PostgreSql
{
	/// <summary>The format of a PostgreSQL dump (pg_dump's --format).</summary>
	[DataContract]
	public enum PostgreSqlFileFormat : byte
	{
		[EnumMember]
		Plain = 0,

		[EnumMember]
		Custom = 1,

		[EnumMember]
		Tar = 2,

		[EnumMember]
		Directory = 3
	}
}
