namespace DorneDex.App.Context.Model.Job
{
  /// <summary>
  /// Job type.
  /// </summary>
  public enum JobType : byte
  {
    /// <summary>
    /// Unknown.
    /// </summary>
    Unknown = 0,

    /// <summary>
    /// Backup.
    /// </summary>
    Backup,

    /// <summary>
    /// Maintenance.
    /// </summary>
    Maintenance,

    /// <summary>
    /// Restore.
    /// </summary>
    Restore
  }
}
