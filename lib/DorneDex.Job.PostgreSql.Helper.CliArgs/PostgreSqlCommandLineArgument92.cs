using System;
using System.Collections.Generic;

namespace DorneDex.Job.PostgreSql.Helper.CliArgs
{
	/// <summary>
	/// The tools of PostgreSQL 9.2 to 10: as the newest, but pg_dump before 9.4 has no --if-exists.
	/// </summary>
	public class PostgreSqlCommandLineArgument92 : PostgreSqlCommandLineArgumentBase
	{
		public PostgreSqlCommandLineArgument92(Version version)
			: base(version)
		{
		}

		protected override IEnumerable<string> GetUnsupportedDumpParameters()
		{
			foreach (var parameter in base.GetUnsupportedDumpParameters())
			{
				yield return parameter;
			}

			if (Version != null && Version < new Version(9, 4))
			{
				yield return "--if-exists";
			}
		}
	}
}
