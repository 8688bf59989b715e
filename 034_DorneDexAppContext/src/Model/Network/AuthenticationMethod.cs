namespace DorneDex.App.Context.Model.Network
{
  /// <summary>
  /// Authentication method.
  /// </summary>
  public enum AuthenticationMethod : byte
  {
    /// <summary>
    /// Password authentication.
    /// </summary>
    Password = 1,

    /// <summary>
    /// Public key authentication.
    /// </summary>
    PublicKey = 4
  }
}
