/*
 * Backup options with a read-only verification flag; IDatabaseOperations.VerifyBackupFile takes
 * these options.
 */
using System.ComponentModel;

namespace Net.Tortevik.DorneDex.Job.Business.Interface
{
    public interface IDatabaseBackupOptions : INotifyPropertyChanged
    {
        bool VerifyBackupFile { get; }
    }
}
