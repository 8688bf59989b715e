/*
 * Runs a maintenance job's scripts through the given executor: the before scripts first, then the
 * after scripts. Each set runs only when an executor exists and that set is non-empty. No other
 * work happens between the two sets.
 */
using NLog;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Net.Tortevik.DorneDex.Job.Core.Scripting;
using Net.Tortevik.DorneDex.Job.Business.Internal;

namespace Net.Tortevik.DorneDex.Job.Core.MaintenanceJob
{
    internal static class MaintenanceJobHandler
    {
        private static Logger Log => LogManager.GetCurrentClassLogger();

        public static void MaintenanceJob(IJob job, IJobRunInfo runInfo, IScriptExecutor scriptsExecutor, IJobInfo jobInfo, JobRunReport result, ref bool scriptsAfterRun) 
        {
            var log = Log;
            log.Debug("{0}. Begin.", nameof(MaintenanceJob));

            if (scriptsExecutor != null && jobInfo.JobScripts.ScriptsBefore.Count > 0)
            {
                log.Debug("{0}. Running BEFORE scripts...", nameof(MaintenanceJob));
                scriptsExecutor.RunScripts(ScriptsLaunchInfo.CreateBeforeInfo(job, runInfo, isBackupSuccess: false));
            }

            if (scriptsExecutor != null && jobInfo.JobScripts.ScriptsAfter.Count > 0)
            {
                log.Debug("{0}. Running AFTER scripts...", nameof(MaintenanceJob));
                // The caller's flag is cleared just before the after scripts start.
                scriptsAfterRun = false;
                // After scripts are told of success only when the report holds zero errors.
                scriptsExecutor.RunScripts(ScriptsLaunchInfo.CreateAfterInfo(job, runInfo, result.ErrorCount == 0));
            }

            log.Debug("{0}. Return. ", nameof(MaintenanceJob));
        }
    }
}
