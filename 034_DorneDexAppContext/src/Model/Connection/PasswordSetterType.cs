using System;

namespace DorneDex.App.Context.Model.Connection
{
  /// <summary>
  /// Password setter type.
  /// </summary>
  public enum PasswordSetterType : byte
  {
    /// <summary>
    /// Environment.
    /// </summary>
    Environment = 0,

    /// <summary>
    /// File.
    /// </summary>
    File
  }
}
