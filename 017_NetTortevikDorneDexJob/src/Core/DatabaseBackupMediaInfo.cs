/*
 * Holds the server type, database name and backup file that describe a database backup; all three
 * are fixed at construction, while whether the file is local to the server is left to subclasses.
 */
namespace Net.Tortevik.DorneDex.Job.Core
{
  using System.IO;

  public abstract class DatabaseBackupMediaInfo
  {
    protected DatabaseBackupMediaInfo(IDbServerType serverType, string databaseName, FileInfo backupFileInfo)
    {
      this.ServerType = serverType;
      this.DatabaseName = databaseName;
      this.BackupFileInfo = backupFileInfo;
    }

    public IDbServerType ServerType { get; private set; }
    public string DatabaseName { get; private set; }
    public FileInfo BackupFileInfo { get; private set; }
    public abstract bool IsLocalServerFile { get; set; }
  }
}
