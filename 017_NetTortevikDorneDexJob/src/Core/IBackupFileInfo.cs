/*
 * Links one destination file to the object it backs up, the time of that backup and its backup
 * type.
 */
using System;
using Net.Tortevik.DorneDex.Destination.Core;
using Net.Tortevik.DorneDex.Job.Business.Interface;

namespace Net.Tortevik.DorneDex.Job.Core
{
    public interface IBackupFileInfo
    {
        IDestinationFileInfo File { get; set; }
        string ObjectName { get; set; }
        DateTime BackupAt { get; set; }
        IDbBackupType BackupType { get; set; }
    }
}
