using Net.Tortevik.DorneDex.Job.Business.Interface;
using Net.Tortevik.DorneDex.Job.Core.Scripting;

namespace Tortevik.NET.DorneDex.Job.MySql.impl
{
	/// <summary>
	/// Runs a MySQL job's SQL scripts (before and after the backup) through the mysql client of the
	/// job's connection. The script can read @DORNEDEX_BACKUP_TYPE, and after the backup
	/// @DORNEDEX_JOB_SUCCESS (1 or 0); what the client prints goes to the job's log.
	/// </summary>
	public class MySqlScriptExecutor : DatabaseScriptExecutor
	{
		public MySqlScriptExecutor(IJobInfo jobInfo)
			: base(jobInfo)
		{
		}
	}
}
