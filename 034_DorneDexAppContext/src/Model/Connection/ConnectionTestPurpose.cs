namespace DorneDex.App.Context.Model.Connection
{
  /// <summary>
  /// Connection test purpose.
  /// </summary>
  public enum ConnectionTestPurpose
  {
    /// <summary>
    /// Test.
    /// </summary>
    Test = 0,

    /// <summary>
    /// Save.
    /// </summary>
    Save
  }
}
