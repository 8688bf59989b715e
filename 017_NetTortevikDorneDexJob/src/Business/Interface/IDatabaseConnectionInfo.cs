/*
 * Connection to one database server. It builds connection strings for a chosen initial database,
 * reports the server name and type, gives the default backup folder and sub-folder paths, checks
 * the connection, and restores a database from files mapped to their backup object types. It can
 * be cloned and raises change notifications. Its DatabaseOperations exposes the wider operation
 * set, which points back to this object through DatabaseConnectionInfo.
 */
using System;
using System.ComponentModel;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Log.Backup;
using Tortevik.SqlServerMeta;
using System.Threading;
using System.Collections.Generic;
using System.IO;

namespace Net.Tortevik.DorneDex.Job.Business.Interface
{
    public interface IDatabaseConnectionInfo : INotifyPropertyChanged, ICloneable
    {
        long? JobCredentialsId { get; set; }
        IDatabaseOperations DatabaseOperations { get; }
        bool IsDefined { get; }
        string GetConnectionString(string initialDatabase, bool asynchronousProcessing = true);
        string DefaultDatabaseName { get; }
        string GetDefaultBackupFolder();
        string GetBackupFolder(string subFolder);
        bool CheckConnection(out string errorMessage);
        string Server { get; set; }
        string GetServerName();
        ServerType ServerType { get; }
        ServerType GetServerType();
        [Obsolete]
        string[] GetBackupExt();
        void Restore(string dbname, Dictionary<FileInfo, ObjectType> backupPoints, CancellationToken cancellationToken);
    }
}
