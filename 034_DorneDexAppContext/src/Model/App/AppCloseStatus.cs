namespace DorneDex.App.Context.Model.App
{
  /// <summary>
  /// Status for close application.
  /// </summary>
  public enum AppCloseStatus
  {
    /// <summary>
    /// General.
    /// </summary>
    General = 0,

    /// <summary>
    /// Update was requested.
    /// </summary>
    UpdateRequesting,

    /// <summary>
    /// Reopen is requested.
    /// </summary>
    UpdateRequested,

    /// <summary>
    /// Closing (the service asked the app to close).
    /// </summary>
    Closing,

    Closed,

    UpdateCompleted,

    None = General
  }
}
