/*
 * One source folder with a path and a name; it builds its archive file name from the job and the
 * backup time.
 */
using System;
using System.ComponentModel;

namespace Net.Tortevik.DorneDex.Job.Business.Interface
{
    public interface IFolderSource : INotifyPropertyChanged
    {
        string Path { get; set; }
        string Name { get; set; }
        string GenerateArchiveFileName(IJob job, DateTime backupTime);
    }
}
