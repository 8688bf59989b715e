using Net.Tortevik.DorneDex.Job.Business.Interface;
using Net.Tortevik.DorneDex.Job.Core.Scripting;

namespace Tortevik.NET.DorneDex.Job.PhpMySql.Impl
{
	/// <summary>
	/// Runs a phpMyAdmin job's SQL scripts (before and after the backup) through the panel of the
	/// job's connection (its SQL page, by the database operations of the connection).
	/// </summary>
	public class PhpMyAdminScriptExecutor : DatabaseScriptExecutor
	{
		public PhpMyAdminScriptExecutor(IJobInfo jobInfo)
			: base(jobInfo)
		{
		}
	}
}
