/*
 * Groups backup object kinds for display and lookup. Each member shares its number with the
 * matching full-backup member of the ObjectType enum declared in this namespace, so Database is 1
 * and Folder is 4, and a cast between the two enums keeps full-backup values intact. GetName turns
 * a value into a resource string, and GetObjectTypes widens it into every stored backup kind that
 * belongs to it.
 */
using System.Runtime.Serialization;
using Net.Tortevik.DorneDex.Client.Resources.Data;

namespace Net.Tortevik.DorneDex.Log.Backup
{
    [DataContract]
    public enum BackupObjectType : byte
    {
        [EnumMember]
        Database = (byte)ObjectType.DatabaseFullBackup,

        [EnumMember]
        Folder = (byte)ObjectType.FolderFullBackup
    }


    public static class BackupObjectTypeExt
    {
        /// <summary>
        /// Known values get the localized resource text; any other byte cast to this enum falls to
        /// ToString, so (BackupObjectType)9 yields "9".
        /// </summary>
        public static string GetName(this BackupObjectType value)
        {
            switch (value)
            {
                case BackupObjectType.Database:
                    return Strings.Ws_ObjectTypeDatabase;
                case BackupObjectType.Folder:
                    return Strings.Ws_ObjectTypeFolder;
                default:
                    return value.ToString();
            }
        }
        
        /// <summary>
        /// A new array is built on each call, so callers may change it freely.
        /// </summary>
        public static ObjectType[] GetObjectTypes(this BackupObjectType value)
        {
            switch (value)
            {
                case BackupObjectType.Database:
                    // A database covers full, differential and transaction-log backups; the
                    // incremental and copy-only kinds are not in this set.
                    return new[]
                    {
                        ObjectType.DatabaseFullBackup,
                        ObjectType.DatabaseDifferentialBackup,
                        ObjectType.DatabaseTransactionLogBackup
                    };
                case BackupObjectType.Folder:
                    return new[]
                    {
                        ObjectType.FolderFullBackup
                    };
                default:
                    // Unknown values return an empty array rather than null.
                    return new ObjectType[0];
            }
        }
    }
}
