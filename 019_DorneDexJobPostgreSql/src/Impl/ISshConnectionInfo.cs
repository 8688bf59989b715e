using Net.Tortevik.DorneDex.Defs.Communication;

namespace DorneDex.Job.PostgreSql.Impl;

/// <summary>
/// Defines the interface for SSH connection configuration used for secure tunneling of database connections.
/// </summary>
/// <remarks>
/// This interface describes the SSH tunnel parameters that enable
/// secure access to remote database servers behind firewalls or over untrusted networks. When SSH tunneling
/// is enabled, database traffic is routed through the SSH server.
/// </remarks>
public interface ISshConnectionInfo
{
    /// <summary>
    /// Gets or sets the authentication method used to establish the SSH connection.
    /// </summary>
    /// <value>
    /// A value of type <see cref="SshAuthenticationMethod"/> indicating how to authenticate on the SSH server.
    /// </value>
    SshAuthenticationMethod SshAuthenticationMethod { get; set; }

    /// <summary>
    /// Gets or sets the hostname or IP address of the SSH server.
    /// </summary>
    /// <value>
    /// The SSH server hostname or IP address.
    /// </value>
    /// <remarks>
    /// The SSH server is the intermediary host that forwards database traffic to the actual PostgreSQL server.
    /// </remarks>
    string SshHost { get; set; }

    /// <summary>
    /// Gets or sets the port number mapped for the SSH tunnel.
    /// </summary>
    ushort SshMappedPort { get; set; }

    /// <summary>
    /// Gets or sets the password for password-based SSH authentication.
    /// </summary>
    /// <value>
    /// The SSH account password.
    /// </value>
    string SshPassword { get; set; }

    /// <summary>
    /// Gets or sets the TCP port number of the SSH server.
    /// </summary>
    /// <value>
    /// The SSH server port number. The standard SSH port is 22.
    /// </value>
    ushort SshPort { get; set; }

    /// <summary>
    /// Gets or sets the private key for public key-based SSH authentication.
    /// </summary>
    /// <value>
    /// The private key that matches the public key registered on the SSH server.
    /// </value>
    string SshPrivateKey { get; set; }

    /// <summary>
    /// Gets or sets the username for SSH authentication on the SSH server.
    /// </summary>
    /// <value>
    /// An SSH account username that exists on the server.
    /// </value>
    string SshUsername { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether to route the database connection through an SSH tunnel.
    /// </summary>
    /// <value>
    /// <c>true</c> to tunnel the connection through the specified SSH server; <c>false</c> to connect directly.
    /// </value>
    bool UseSsh { get; set; }
}
