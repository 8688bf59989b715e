using Net.Tortevik.DorneDex.Job.Business.Common.Job;
using Tortevik.SqlServerMeta;

namespace Net.Tortevik.DorneDex.Job.Business.Interface
{
    /// <summary>
    /// Backup type with its char code, object type and names; CanBackup checks it against the
    /// server type.
    /// </summary>
    public interface IDbBackupType
    {
        SqlBackupType BackupType { get; }
        char ToChar();
        byte ObjectType { get; }
        string Name { get; }
        string VarName { get; }
        /// <summary>
        /// Checks the types of the server and the backup 
        /// </summary>
        /// <param name="serverType">Type of the server</param>
        /// <returns>True - if the backup type can be used for the server type</returns>
        bool CanBackup(ServerType serverType);
        /// <summary>
        /// True when the type covers all databases, not one.
        /// </summary>
        bool IsForAllDatabases { get; }
    }
}
