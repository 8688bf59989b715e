/*
 * Describes one batch of scripts for a single execution step, and is the input that RunScripts
 * works through.
 */
using System.Collections.Generic;
using Net.Tortevik.DorneDex.Job.Business.Interface;

namespace Net.Tortevik.DorneDex.Job.Core.Scripting
{
	public class ScriptsLaunchInfo
	{
		public ScriptsLaunchInfo()
		{ }
		public ScriptsLaunchInfo(IJob job, ScriptExecutionStep executionStep, IJobRunInfo jobRunInfo, IEnumerable<IScriptEntry> scriptEntries, bool isBackupSuccess)
			: this()
		{
			Job = job;
			ExecutionStep = executionStep;
			JobRunInfo = jobRunInfo;
			ScriptEntries = scriptEntries;
			IsBackupSuccess = isBackupSuccess;
		}

		/// <summary>
		/// Both factories read the job's script lists. isBackupSuccess is stored either way, but
		/// command-line scripts export it only in the after step.
		/// </summary>
		public static ScriptsLaunchInfo CreateBeforeInfo(IJob job, IJobRunInfo jobRunInfo, bool isBackupSuccess)
		{
			return new ScriptsLaunchInfo(job, ScriptExecutionStep.BeforeBackup, jobRunInfo, job.JobInfo.JobScripts.ScriptsBefore, isBackupSuccess);
		}
		
		public static ScriptsLaunchInfo CreateAfterInfo(IJob job, IJobRunInfo jobRunInfo, bool isBackupSuccess)
		{
			return new ScriptsLaunchInfo(job, ScriptExecutionStep.AfterBackup, jobRunInfo, job.JobInfo.JobScripts.ScriptsAfter, isBackupSuccess);
		}
		
		/// <summary>
		/// RunScripts enumerates this sequence more than once: up to twice for the security checks
		/// and once more through the filtered loop.
		/// </summary>
		public IEnumerable<IScriptEntry> ScriptEntries { get; set; }
		public ScriptExecutionStep ExecutionStep { get; set; }
		public IJob Job { get; set; }
		public IJobRunInfo JobRunInfo { get; set; }
		public bool IsBackupSuccess { get; set; }
	}
}
