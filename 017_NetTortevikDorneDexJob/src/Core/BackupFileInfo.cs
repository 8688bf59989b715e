/*
 * Data holder that ties a destination file to the name, time and backup type of the backed-up
 * object it belongs to.
 */
using System;
using Net.Tortevik.DorneDex.Destination.Core;

namespace Net.Tortevik.DorneDex.Job.Core
{
    public class BackupFileInfo : IBackupFileInfo
    {
        public IDestinationFileInfo File { get; set; }
        public string ObjectName { get; set; }
        public DateTime BackupAt { get; set; }
        public IDbBackupType BackupType { get; set; }
    }
}
