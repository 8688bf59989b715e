using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Net.Tortevik.DorneDex.Destination.Core;

namespace Net.Tortevik.DorneDex.Job.Core
{
    /// <summary>
    /// Settings for folder backups: the source folders plus include and exclude file masks.
    /// </summary>
    public interface IFolderBackupInfo : INotifyPropertyChanged
    {
        /// <summary>
        /// Nullable, so "not set" can be told apart from disabled.
        /// </summary>
        bool? Enabled { get;set;}
        
        /// <summary>
        /// Mask for filtering of files included into archive.
        /// </summary>
        ICollection<string> IncludeMasks { get;set;}

        /// <summary>
        /// Mask for filtering of files excluded from archive.
        /// </summary>
        ICollection<string> ExcludeMasks { get;set;}

        /// <summary>
        /// Collection of folders for backup.
        /// </summary>
        ICollection<IFolderSource> Folders { get;set;}

        string GenerateName(string path);

        /// <summary>
        /// Read-only property; the collection it returns can still be changed in place.
        /// </summary>
        Collection<IBackupObjectType> BackupTypes { get; }
    }
}
