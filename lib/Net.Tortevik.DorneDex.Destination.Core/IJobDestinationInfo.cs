using System.Collections.ObjectModel;
using System.ComponentModel;
using PRINORA.Channel.Contract.DataContract.Destination;

namespace Net.Tortevik.DorneDex.Destination.Core
{
    /// <summary>
    /// How one job uses one destination: the folder, which backups go there, how long they are
    /// kept and how uploads are checked.
    /// </summary>
    public interface IJobDestinationInfo : INotifyPropertyChanged
    {
        string Path { get; set; }

        JobDestinationType JobDestinationType { get; set; }

        /// <summary>
        /// Position of the destination among the job's destinations.
        /// </summary>
        int Ord { get; set; }

        Collection<IBackupObjectType> BackupTypes { get; set; }

        IKeepInfo KeepInfo { get; set; }

        IKeepInfo IncKeepInfo { get; set; }

        IGfsKeepInfo GfsKeepInfo { get; set; }

        IVerificationAction VerificationAfterUploading { get; set; }

        bool UseCleanupScanMode { get; set; }

        bool SearchInSubfolders { get; set; }

        bool IsUploadSpeedLimitEnabled { get; set; }

        int MaxUploadSpeedKilobytesPerSecond { get; set; }
    }
}
