/*
 * Narrower two-value command: back the object up, or skip it with a warning.
 */
namespace Net.Tortevik.DorneDex.Job.Business.Common.Job
{
    public enum ObjectBackupCommand : byte
    {
        Backup = 0,
        SkipWarning = 1
    }
}
