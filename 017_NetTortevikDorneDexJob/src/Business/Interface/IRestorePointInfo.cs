/*
 * One restore point: the backup file, when it was taken and its backup object type.
 */
using System;
using System.IO;
using Net.Tortevik.DorneDex.Log.Backup;

namespace Net.Tortevik.DorneDex.Job.Business.Interface
{
    public interface IRestorePointInfo
    {
        FileInfo BackupFile { get; }
        DateTime BackupAt { get; }
        ObjectType ObjectType { get; }
    }
}
