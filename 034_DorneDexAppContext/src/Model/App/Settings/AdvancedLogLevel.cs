namespace DorneDex.App.Context.Model.App.Settings
{
  /// <summary>
  /// Advanced log level.
  /// </summary>
  public enum AdvancedLogLevel : byte
  {
    /// <summary>
    /// Debug.
    /// </summary>
    Debug = 0,

    /// <summary>
    /// Trace.
    /// </summary>
    Trace
  }
}
