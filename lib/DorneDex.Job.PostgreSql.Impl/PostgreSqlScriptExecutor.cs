using Net.Tortevik.DorneDex.Job.Business.Interface;
using Net.Tortevik.DorneDex.Job.Core.Scripting;

namespace DorneDex.Job.PostgreSql.Impl
{
	/// <summary>
	/// Runs a PostgreSQL job's SQL scripts (before and after the backup) through the psql client of the
	/// job's connection, in its default database; what the client prints goes to the job's log.
	/// </summary>
	public class PostgreSqlScriptExecutor : DatabaseScriptExecutor
	{
		public PostgreSqlScriptExecutor(IJobInfo jobInfo)
			: base(jobInfo)
		{
		}
	}
}
