/*
 * Describes a cloneable, change-notifying database server connection: whether it is defined, how
 * connection strings are built, its backup folders, a connection check that returns an error
 * message, and the server and its type.
 */
using System;
using System.ComponentModel;
using IResource = Net.Tortevik.DorneDex.Client.Resources.Interfaces.IResource;
namespace Net.Tortevik.DorneDex.Job.Core {
    public interface IDatabaseConnectionInfo : INotifyPropertyChanged, ICloneable {
        bool IsDefined { get; }
        string GetConnectionString(string initialDatabase, bool asynchronousProcessing = true);
        string GetDefaultBackupFolder();
        string GetBackupFolder();
        bool CheckConnection(out string errorMessage);
        string Server { get; }
        ServerType ServerType { get; }
        ServerType GetServerType();
    }
}
