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
    Heavy,

    /// <summary>
    /// Not recommended in the list of server types.
    /// </summary>
    Weightless,

    /// <summary>
    /// Recommended in the list of server types.
    /// </summary>
    WeightfulRecommended
  }
}
