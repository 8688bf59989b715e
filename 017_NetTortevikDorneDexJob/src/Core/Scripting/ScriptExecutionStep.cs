/*
 * Two script execution steps: before backup and after backup.
 */
namespace Net.Tortevik.DorneDex.Job.Core.Scripting
{
    public enum ScriptExecutionStep
    {
        BeforeBackup,
        AfterBackup
    }
}
