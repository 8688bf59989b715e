using System;

namespace DorneDex.Job.PostgreSql.Helper.CliArgs
{
	/// <summary>
	/// Picks the command lines for a version of the PostgreSQL tools: before 9.2 (procpid instead
	/// of pid), 9.2 to 10, 11 and later; an unknown version (null) takes the newest.
	/// </summary>
	public static class PostgreSqlCommandLineFactory
	{
		public static PostgreSqlCommandLineArgumentBase GetInstance(Version version = null)
		{
			if (version == null || version.Major >= 11)
			{
				return new PostgreSqlCommandLineArgument110(version);
			}

			if (version < new Version(9, 2))
			{
				return new PostgreSqlCommandLineArgument91(version);
			}

			return new PostgreSqlCommandLineArgument92(version);
		}
	}
}
