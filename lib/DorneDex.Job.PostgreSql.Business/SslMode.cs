using DorneDex.Data.Common.Meta;

namespace DorneDex.Job.PostgreSql.Business
{
	/// <summary>
	/// libpq's sslmode for a PostgreSQL connection, given to the tools as PGSSLMODE (the
	/// StringValue). The numbers are those of the contract's SslMode, which is cast to it.
	/// </summary>
	public enum SslMode : byte
	{
		[StringValue("disable")]
		Disable = 0,

		[StringValue("prefer")]
		Prefer = 1,

		[StringValue("require")]
		Require = 2,

		[StringValue("allow")]
		Allow = 3,

		[StringValue("verify-ca")]
		VerifyCa = 4,

		[StringValue("verify-full")]
		VerifyFull = 5
	}
}
