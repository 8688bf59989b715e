namespace DorneDex.App.Context.Model.Common
{
  /// <summary>
  /// Command status.
  /// </summary>
  public enum CommandStatus : byte
  {
    /// <summary>
    /// Created.
    /// </summary>
    Created = 0,

    /// <summary>
    /// Running.
    /// </summary>
    Running,

    /// <summary>
    /// Success.
    /// </summary>
    Success,

    /// <summary>
    /// Failed.
    /// </summary>
    Failed,

    /// <summary>
    /// Cancelled.
    /// </summary>
    Cancelled,

    // Names the windows use for the states above.
    None = Created,
    InProgress = Running,
    Succeeded = Success,
    UpdateCompleted = Success,
    Error = Failed,
    Canceled = Cancelled
  }
}
