using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption.PostgreSql
{
	/// <summary>
	/// libpq's sslmode for a PostgreSQL connection (PGSSLMODE). Numbers as the desktop model's
	/// SslMode, which mirrors this contract.
	/// </summary>
	[DataContract]
	public enum SslMode : byte
	{
		[EnumMember]
		Disable = 0,

		[EnumMember]
		Prefer = 1,

		[EnumMember]
		Require = 2,

		[EnumMember]
		Allow = 3,

		[EnumMember]
		VerifyCa = 4,

		[EnumMember]
		VerifyFull = 5
	}
}
