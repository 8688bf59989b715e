namespace DorneDex.Job.PostgreSql.Business
{
	/// <summary>
	/// How the PostgreSQL tools get the password: in the PGPASSWORD environment variable, or from
	/// the user's password file (pgpass.conf / .pgpass, which the job writes the entry into).
	/// The numbers are those of the contract's PostgresqlPasswordSetterType.
	/// </summary>
	public enum PasswordSetterType : byte
	{
		Environment = 0,
		File = 1
	}
}
