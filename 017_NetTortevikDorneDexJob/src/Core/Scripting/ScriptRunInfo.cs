/*
 * Carries what one script needs into its task: the entry, the job, the run info, the execution
 * step, the backup result and the cancellation token, all fixed after construction. The one
 * settable member, ExtendedData, is written while the script runs; the command-line runners store
 * their Process there so a cancel handler can reach it.
 */
using System.Threading;
using Net.Tortevik.DorneDex.Job.Business.Interface;

namespace Net.Tortevik.DorneDex.Job.Core.Scripting;

public class ScriptRunInfo
{
    public ScriptRunInfo(IScriptEntry scriptEntry, IJob job, IJobRunInfo jobRunInfo, ScriptExecutionStep executionStep, bool isBackupSuccess, CancellationToken cancellationToken)
    {
        ScriptEntry = scriptEntry;
        Job = job;
        JobRunInfo = jobRunInfo;
        ExecutionStep = executionStep;
        IsBackupSuccess = isBackupSuccess;
        CancellationToken = cancellationToken;
    }

    public ScriptRunInfo(ScriptsLaunchInfo scriptsLaunchInfo, IScriptEntry scriptEntry, CancellationToken cancellationToken) : this(scriptEntry, scriptsLaunchInfo.Job, scriptsLaunchInfo.JobRunInfo, scriptsLaunchInfo.ExecutionStep, scriptsLaunchInfo.IsBackupSuccess, cancellationToken)
    {
    }
    public IScriptEntry ScriptEntry { get; private set; }
    public IJob Job { get; private set; }
    public IJobRunInfo JobRunInfo { get; private set; }
    public ScriptExecutionStep ExecutionStep { get; private set; }
    public bool IsBackupSuccess { get; private set; }
    public CancellationToken CancellationToken { get; private set; }
    public object ExtendedData { get;set; }
}
