namespace DorneDex.App.Context.Model.Connection
{
  /// <summary>
  /// SSL mode.
  /// </summary>
  public enum SslMode : byte
  {
    /// <summary>
    /// Disable SSL.
    /// </summary>
    Disable = 0,

    /// <summary>
    /// First trying SSL; on error try not SSL.
    /// </summary>
    Prefer,

    /// <summary>
    /// Require an encrypted connection.
    /// </summary>
    Require,

    /// <summary>
    /// First trying not SSL; on error try SSL.
    /// </summary>
    Allow,

    /// <summary>
    /// Require an encrypted connection with a server-validated certificate.
    /// </summary>
    VerifyCa,

    /// <summary>
    /// Require an encrypted connection with a server-validated certificate
    /// and verification that the server name matches the certificate.
    /// </summary>
    VerifyFull
  }
}
