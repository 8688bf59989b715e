/*
 * Maps one-character backup type codes and byte object type codes to categories. The char
 * predicates report whether a code is full, differential, transaction log or copy-only, and the
 * byte predicates sort object types into database or folder kinds. Comparisons are case-sensitive,
 * so 'f' and 'F' are separate codes.
 */
namespace Net.Tortevik.DorneDex.Messages.Data.Backup
{
    public static class BackupDataDefs
    {
        public const char FullBackupType = 'f';
        public const char FullCopyBackupType = 'F';
        public const char DiffBackupType = 'd';
        public const char LogTranBackupType = 'l';
        public const char LogTranCopyBackupType = 'L';
        public const char IncBackupType = 'i';
        public const char FolderBackupType = 'p';
        public const char UnknownBackupType = 'u';

        public const byte UnknownObjectType = 0;
        public const byte FullObjectType = 1;
        public const byte DiffObjectType = 2;
        public const byte LogTranObjectType = 3;
        public const byte FolderObjectType = 4;
        public const byte IncObjectType = 5;
        public const byte FullCopyOnlyObjectType = 6;
        public const byte LogCopyOnlyObjectType = 7;

        /// <summary>
        /// The incremental 'i' and folder 'p' codes match none of IsFullBackup,
        /// IsDifferentialBackup or IsTransactionLogBackup, so all three return false for them.
        /// </summary>
        public static bool IsFullBackup(char backupType)
        {
            return
                backupType == FullBackupType ||
                backupType == FullCopyBackupType;
        }

        public static bool IsDifferentialBackup(char backupType)
        {
            return backupType == DiffBackupType;
        }

        public static bool IsTransactionLogBackup(char backupType)
        {
            return
                backupType == LogTranBackupType ||
                backupType == LogTranCopyBackupType;
        }

        /// <summary>
        /// A differential code returns the caller's undefValue instead of a fixed answer, which is
        /// false by default. For example, 'F' gives true, 'd' with undefValue true gives true, and
        /// 'i' gives false.
        /// </summary>
        public static bool IsCopyOnlyBackup(char backupType, bool undefValue = false)
        {
            switch (backupType)
            {
                case FullCopyBackupType:
                case LogTranCopyBackupType:
                    return true;
                case DiffBackupType:
                    return undefValue;
                default:
                    return false;
            }
        }

        /// <summary>
        /// True for every object type except Unknown (0) and Folder (4), so 1, 2, 3, 5, 6 and 7 all
        /// count as databases.
        /// </summary>
        public static bool IsDatabase(byte objectType)
        {
            return
                objectType == FullObjectType ||
                objectType == DiffObjectType ||
                objectType == LogTranObjectType ||
                objectType == FullCopyOnlyObjectType ||
                objectType == LogCopyOnlyObjectType ||
                objectType == IncObjectType;
        }

        public static bool IsFolder(byte objectType)
        {
            return objectType == FolderObjectType;
        }
    }
}
