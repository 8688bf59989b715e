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
    File,

    /// <summary>
    /// The password goes to the client in a password file (the name the model uses).
    /// </summary>
    PassFile = File
  }
}
