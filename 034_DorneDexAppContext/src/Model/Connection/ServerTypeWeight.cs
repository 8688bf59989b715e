namespace DorneDex.App.Context.Model.Connection
{
  /// <summary>
  /// Server type weight.
  /// </summary>
  public enum ServerTypeWeight : byte
  {
    /// <summary>
    /// Medium weight.
    /// </summary>
    Medium = 0,

    /// <summary>
    /// Server weight.
    /// </summary>
    Heavy
  }
}
