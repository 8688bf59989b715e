/*
 * Outcome of backing up one object to one destination: the object's type, its current and original
 * name, the files written there, success or failure, and an Exception.
 */
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Destination.Core;
using Net.Tortevik.DorneDex.Job.Business.Common;
using System;

namespace Net.Tortevik.DorneDex.Job.Business.Interface
{
    public interface IDestinationBackupResult
    {
        DestinationId DestinationId { get; }
        byte ObjectType { get; }
        string ObjectName { get; }
        string OriginalObjectName { get; }
        IDestinationFileInfo[] BackupFiles { get; }
        BackupResult Result { get; }
        Exception Error { get; }
    }
}
