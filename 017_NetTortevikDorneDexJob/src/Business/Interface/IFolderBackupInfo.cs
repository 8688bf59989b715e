/*
 * Folder side of a job: a nullable enabled flag, include and exclude masks, the source folders and
 * the backup types. GenerateName builds a name from a path.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Net.Tortevik.DorneDex.Destination.Core;

namespace Net.Tortevik.DorneDex.Job.Business.Interface
{
    public interface IFolderBackupInfo : INotifyPropertyChanged
    {
        bool? Enabled { get; set; }
        ICollection<string> IncludeMasks { get; set; }
        ICollection<string> ExcludeMasks { get; set; }
        ICollection<IFolderSource> Folders { get; set; }
        string GenerateName(string path);
        Collection<IBackupObjectType> BackupTypes { get; }
    }
}
