using System;

namespace DorneDex.App.Context.Model.Common
{
  /// <summary>
  /// Enum model.
  /// </summary>
  public interface IEnumModel
  {
    /// <summary>
    /// Enum value.
    /// </summary>
    object Value { get; }
  }
}
