/*
 * Maps each SqlBackupType value to the ObjectType category used for backup logging, one case per
 * enum member, so callers can label a SQL or folder backup with its object type.
 */
using System;

using Net.Tortevik.DorneDex.Log.Backup;

namespace Net.Tortevik.DorneDex.Job.Business.Common.Job.Ext
{
  public static class SqlBackupTypeExt
  {
    public static ObjectType ToObjectType(this SqlBackupType backupType)
    {
      switch (backupType) {
      case SqlBackupType.Full:
        return ObjectType.DatabaseFullBackup;
      case SqlBackupType.Diff:
        return ObjectType.DatabaseDifferentialBackup;
      case SqlBackupType.LogTran:
        return ObjectType.DatabaseTransactionLogBackup;
      case SqlBackupType.Folder:
        return ObjectType.FolderFullBackup;
      case SqlBackupType.FullCopy:
        return ObjectType.DatabaseFullCopyOnlyBackup;
      case SqlBackupType.LogTranCopy:
        return ObjectType.DatabaseTransactionLogCopyOnlyBackup;
      case SqlBackupType.Incremental:
        return ObjectType.DatabaseIncBackup;
      // None is not an error: it maps to ObjectType.Unknown.
      case SqlBackupType.None:
        return ObjectType.Unknown;
      // Any value outside the listed members, such as an integer cast to the enum, throws instead
      // of falling back to Unknown.
      default:
        throw new ArgumentOutOfRangeException(nameof(backupType), backupType,
                                              "Can't convert to object type. " +
                                              $"Class: \"{nameof(SqlBackupTypeExt)}\".");
      }
    }
  }
}
