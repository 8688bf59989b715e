/*
 * Records how one backup object went to one destination: the destination, object type and name,
 * the files sent, the result and any error.
 */
using System;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Destination.Core;
using Net.Tortevik.DorneDex.Job;

namespace Net.Tortevik.DorneDex.Job.Core
{
    public interface IDestinationBackupResult
    {
        DestinationId DestinationId { get; }
        byte ObjectType { get; }
        string ObjectName { get; }
        IDestinationFileInfo[] BackupFiles { get; }
        BackupResult Result { get; }
        Exception Error { get; }
    }
}
