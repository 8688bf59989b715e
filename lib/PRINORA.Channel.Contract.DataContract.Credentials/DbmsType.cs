using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.Credentials
{
	/// <summary>
	/// The kind of database server a request for credentials is about, or None for any. The
	/// numbers are those of Tortevik.SqlServerMeta.ServerType, to which a value is cast straight
	/// across; keep them matching.
	/// </summary>
	[DataContract]
	public enum DbmsType : byte
	{
		[EnumMember]
		None = 0,

		[EnumMember]
		LocalSqlServer = 1,

		[EnumMember]
		AzureSqlServer = 2,

		[EnumMember]
		RemoteSqlServer = 3,

		[EnumMember]
		MySqlServer = 4,

		[EnumMember]
		PhpMyAdminServer = 5,

		[EnumMember]
		PostgreSql = 6,

		[EnumMember]
		AmazonRdsSqlServer = 7,

		[EnumMember]
		LocalPostgreSql = 10
	}
}
