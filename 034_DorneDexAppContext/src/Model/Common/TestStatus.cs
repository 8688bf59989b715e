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
    Failed
  }
}
