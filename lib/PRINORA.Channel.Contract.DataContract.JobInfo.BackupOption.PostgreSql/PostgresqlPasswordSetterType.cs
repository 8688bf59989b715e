using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption.PostgreSql
{
	/// <summary>
	/// How pg_dump and psql get the password: through the PGPASSWORD environment variable, or
	/// through a password file (PGPASSFILE). Numbers as the desktop model's PasswordSetterType.
	/// </summary>
	[DataContract]
	public enum PostgresqlPasswordSetterType : byte
	{
		[EnumMember]
		Environment = 0,

		[EnumMember]
		File = 1
	}
}
