/*
 * Outcome of backing up one object to one destination. CleanupHandlerBase matches these on
 * DestinationId, ObjectName and Result to decide what to clean. The setters are internal, so only
 * this assembly fills them in.
 */
namespace Net.Tortevik.DorneDex.Job.Core
{
  using System;
  using Net.Tortevik.Client.Common.SyncToGlobalDB;
  using Net.Tortevik.DorneDex.Destination.Core;

  public class DestinationBackupResult : IDestinationBackupResult
  {
    public DestinationId DestinationId { get; internal set; }
    public byte ObjectType { get; internal set; }
    public string ObjectName { get; internal set; }
    public IDestinationFileInfo[] BackupFiles { get; internal set; }
    public BackupResult Result { get; internal set; }
    public Exception Error { get; internal set; }
  }
}
