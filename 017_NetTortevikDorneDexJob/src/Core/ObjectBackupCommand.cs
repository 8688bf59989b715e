/*
 * Two-way command for an object: back it up, or skip it with a warning.
 */
namespace Net.Tortevik.DorneDex.Job.Core
{
    public enum ObjectBackupCommand : byte
    {
        Backup = 0,
        SkipWarning = 1
    }
}
