using DorneDex.App.Context.Model.Common;
using DorneDex.App.Context.Model.Network;
using System.Security;

namespace DorneDex.App.Context.Model.Connection.SSH
{
  /// <summary>
  /// SSH Tunel connection settings.
  /// </summary>
  public interface ISSHTunnelSettings
  {
    /// <summary>
    /// Use SSH connection with SSH Tunnel.
    /// </summary>
    bool UseSSH { get; set; }

    /// <summary>
    /// Ssh server host.
    /// </summary>
    string SSHHostName { get; set; }

    /// <summary>
    /// SSH host name valid.
    /// </summary>
    bool IsSSHHostNameValid { get; }

    /// <summary>
    /// Port on SSH server, numeric.
    /// </summary>
    ushort SSHPort { get; set; }

    /// <summary>
    /// Encrypted port, inside SSH tunnel.
    /// </summary>
    ushort SSHMappedPort { get; set; }

    /// <summary>
    /// Ssh user name.
    /// </summary>
    string SSHUserName { get; set; }

    /// <summary>
    /// SSH authentication type.
    /// </summary>
    EnumModel<AuthenticationMethod> SSHAuthenticationMethod { get; set; }

    /// <summary>
    /// SSH user name valid.
    /// </summary>
    bool IsSSHUserNameValid { get; }

    /// <summary>
    /// Ssh password.
    /// </summary>
    SecureString SSHPassword { get; set; }

    /// <summary>
    /// Ssh private key.
    /// </summary>
    SecureString SSHPrivateKey { get; set; }

    /// <summary>
    /// SSH private key valid.
    /// </summary>
    bool IsSSHPrivateKeyValid { get; }

    /// <summary>
    /// SSH settings are valid.
    /// </summary>
    bool IsSSHValid { get; }

    /// <summary>
    /// All ssh authentication mehtods.
    /// </summary>
    EnumModel<AuthenticationMethod>[] AllSSHAuthenticationMethods { get; }
  }
}
