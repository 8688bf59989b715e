/*
 * Single entry point that runs scripts described by a ScriptsLaunchInfo.
 */
namespace Net.Tortevik.DorneDex.Job.Core.Scripting
{
    public interface IScriptExecutor
    {
        void RunScripts(ScriptsLaunchInfo scriptsLaunchInfo);
    }
}
