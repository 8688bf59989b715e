/*
 * Two-value script outcome: success or failure.
 */
namespace Net.Tortevik.DorneDex.Job.Core.Scripting
{
    public enum ScriptResult
    {
        Success,
        Failed
    }
}
