/*
 * Carries the outcome of backing up one object to one destination. It holds the object's type and
 * names, the files written, the BackupResult and any error. The setters are internal, so only this
 * assembly fills them in.
 */
using System;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Destination.Core;
using Net.Tortevik.DorneDex.Job.Business.Interface;

namespace Net.Tortevik.DorneDex.Job.Business.Common.Destination
{
    public class DestinationBackupResult: IDestinationBackupResult
    {
        public DestinationId DestinationId { get; internal set; }
        public byte ObjectType { get; internal set; }
        public string ObjectName { get; internal set; }
        public string OriginalObjectName { get; internal set; }
        public IDestinationFileInfo[] BackupFiles { get; internal set; }

        public BackupResult Result { get; internal set; }
        public Exception Error { get; internal set; }
    }
}
