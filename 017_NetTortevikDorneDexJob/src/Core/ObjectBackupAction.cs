/*
 * Result of a backup check: back up, or skip silently, with a warning, or with an error.
 */
namespace Net.Tortevik.DorneDex.Job.Core
{
    public enum ObjectBackupAction : byte
    {
        Backup = 0,
        SkipSilent = 1,
        SkipWarning = 2,
        SkipError = 3
    }
}
