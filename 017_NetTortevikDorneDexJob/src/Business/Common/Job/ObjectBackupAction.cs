/*
 * Verdict on backing up or skipping one object, and how loudly; CanBackup and EvaluateBackupType
 * return it.
 */
namespace Net.Tortevik.DorneDex.Job.Business.Common.Job
{
    public enum ObjectBackupAction : byte
    {
        Backup = 0,
        SkipSilent = 1,
        SkipWarning = 2,
        SkipError = 3,
        BackupSilentWarning = 4
    }
}
