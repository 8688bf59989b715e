namespace DorneDex.App.Context.Model.App.Settings
{
  /// <summary>
  /// Application settings type.
  /// </summary>
  public enum AppSettingsType : byte
  {
    /// <summary>
    /// General.
    /// </summary>
    General = 0,

    /// <summary>
    /// Security.
    /// </summary>
    Security,

    /// <summary>
    /// Advanced log.
    /// </summary>
    AdvancedLog
  }
}
