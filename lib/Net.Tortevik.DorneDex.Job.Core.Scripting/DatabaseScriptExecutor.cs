using System;
using System.Collections.Generic;
using System.Linq;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using NLog;

namespace Net.Tortevik.DorneDex.Job.Core.Scripting
{
	/// <summary>
	/// Runs a database job's SQL scripts (before and after the backup) through the database operations of
	/// the job's connection (the server's own client); the script is given the backup type, and after the
	/// backup whether it succeeded; what the client prints goes to the job's log.
	/// </summary>
	public class DatabaseScriptExecutor : ScriptExecutorBase
	{
		private readonly IJobInfo _jobInfo;

		public DatabaseScriptExecutor(IJobInfo jobInfo)
		{
			_jobInfo = jobInfo ?? throw new ArgumentNullException(nameof(jobInfo));
		}

		private static Logger Log => LogManager.GetCurrentClassLogger();

		protected override bool CanExecute(ICommandScript commandScript)
		{
			return commandScript?.Text != null && commandScript.Text.Any(x => !string.IsNullOrWhiteSpace(x));
		}

		protected override void DoRunSqlScript(ScriptRunInfo scriptRunInfo)
		{
			var variables = new Dictionary<string, object>
			{
				{ JobBackupTypeVariable, scriptRunInfo.JobRunInfo.BackupType?.VarName }
			};
			if (scriptRunInfo.ExecutionStep == ScriptExecutionStep.AfterBackup)
			{
				variables.Add(JobBackupSuccessVariable, scriptRunInfo.IsBackupSuccess);
			}

			var script = string.Join(Environment.NewLine, scriptRunInfo.ScriptEntry.CommandScript.Text);
			var operations = _jobInfo.DatabaseBackupInfo.ConnectionInfo.DatabaseOperations;
			scriptRunInfo.JobRunInfo.Logger.BeginForcedSection();
			try
			{
				operations.ExecuteScript(script, variables, scriptRunInfo.CancellationToken, (sender, message) =>
				{
					Log.Debug("{0}. IsError: \"{1}\"; Message: \"{2}\".", nameof(DoRunSqlScript), message.isError, message.message);
					if (message.isError)
					{
						scriptRunInfo.JobRunInfo.Logger.LogError("Job_SqlScriptOut2", "_entry-type", "sql", "Text", message.message);
					}
					else
					{
						scriptRunInfo.JobRunInfo.Logger.LogInfo("Job_SqlScriptOut2", "_entry-type", "sql", "Text", message.message);
					}
				});
			}
			finally
			{
				scriptRunInfo.JobRunInfo.Logger.EndForcedSection();
			}
		}

		/// <summary>A running script stops with the token: the client process is killed.</summary>
		protected override void DoCancelSqlScript(ScriptRunInfo scriptRunInfo)
		{
		}
	}
}
