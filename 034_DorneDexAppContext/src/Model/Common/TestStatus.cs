namespace DorneDex.App.Context.Model.Common
{
  /// <summary>
  /// Test status.
  /// </summary>
  public enum TestStatus : byte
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
    /// The test passed with a warning.
    /// </summary>
    Warning,

    // Names the windows and models use for the states above.
    None = Created,
    Unknown = Created,
    Testing = Running,
    Successful = Success
  }
}
