using System.ComponentModel;

namespace Net.Tortevik.DorneDex.Job.Core
{
    /// <summary>
    /// One folder to back up, under a name used as its backup object.
    /// </summary>
    public interface IFolderSource : INotifyPropertyChanged
    {
        /// <summary>
        /// Backup folder path
        /// </summary>
        string Path { get; set; }

        /// <summary>
        /// Backup object name in the global database
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Builds the archive file name from the job and the backup time.
        /// </summary>
        string GenerateArchiveFileName(IJob job, System.DateTime backupTime );
    }
}
