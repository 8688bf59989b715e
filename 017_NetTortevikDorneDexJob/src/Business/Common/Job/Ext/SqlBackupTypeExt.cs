using System;

using Net.Tortevik.DorneDex.Log.Backup;

namespace Net.Tortevik.DorneDex.Job.Business.Common.Job.Ext
{
  public static class SqlBackupTypeExt
  {
    /// <summary>
    /// Maps each backup kind to its log category, and copy-only kinds keep their own categories.
    /// Any value not listed, such as a newly added member, throws, so new kinds need a case here.
    /// </summary>
    public static ObjectType ToObjectType(this SqlBackupType backupType)
    {
      switch (backupType) {
      case SqlBackupType.Full:
        return ObjectType.DatabaseFull;
      case SqlBackupType.Diff:
        return ObjectType.DatabaseDifferential;
      case SqlBackupType.LogTran:
        return ObjectType.DatabaseTransactionLog;
      case SqlBackupType.Folder:
        return ObjectType.Folder;
      case SqlBackupType.FullCopy:
        return ObjectType.DatabaseCopyOnly;
      case SqlBackupType.LogTranCopy:
        return ObjectType.DatabaseTransactionLogCopyOnly;
      case SqlBackupType.Incremental:
        return ObjectType.DatabaseIncremental;
      case SqlBackupType.None:
        return ObjectType.None;
      default:
        throw new ArgumentOutOfRangeException(nameof(backupType), backupType,
                                              "Can't convert to object type. " +
                                              $"Class: \"{nameof(SqlBackupTypeExt)}\".");
      }
    }
  }
}
