namespace DorneDex.Job.PostgreSql.Impl;

using System;
using System.ComponentModel;
using DorneDex.Job.PostgreSql.Business;
using Net.Tortevik.DorneDex.Job.Business.Interface;

/// <summary>
/// Predefines a local PostgreSQL connection with all necessary connection parameters and behaviors.
/// </summary>
/// <remarks>
/// This interface extends <see cref="IDatabaseConnectionInfo"/> to provide access to PostgreSQL specific
/// connection parameters including authentication details, SSL configuration, and path to the PostgreSQL
/// binary files.
/// </remarks>
public interface ILocalPostgreSqlConnectionInfo : IDatabaseConnectionInfo, INotifyPropertyChanged, ICloneable
{
    /// <summary>
    /// Gets the PostgreSQL server hostname or IP address.
    /// </summary>
    string ConnectionHost { get; }

    /// <summary>
    /// Gets the PostgreSQL server port number.
    /// </summary>
    /// <remarks>
    /// The default PostgreSQL port is 5432. This property allows configuring custom port numbers
    /// for PostgreSQL instances running on non-standard ports.
    /// </remarks>
    ushort ConnectionPort { get; }

    /// <summary>
    /// Gets the PostgreSQL user account name for authentication.
    /// </summary>
    string Login { get; }

    /// <summary>
    /// Gets the PostgreSQL user account password for authentication.
    /// </summary>
    /// <remarks>
    /// Used in conjunction with <see cref="PasswordSetterType"/> to determine how the password
    /// should be provided to the PostgreSQL client.
    /// </remarks>
    string Password { get; }

    /// <summary>
    /// Gets a value indicating how the password is provided to the PostgreSQL client.
    /// </summary>
    PasswordSetterType PasswordSetterType { get; }

    /// <summary>
    /// Gets the local file system path to the PostgreSQL utilities (bin) directory.
    /// </summary>
    /// <remarks>
    /// On Windows, this is the PostgreSQL installation bin directory, for example:
    /// C:\Program Files\PostgreSQL\9.6\bin
    /// </remarks>
    string PathToBinFolder { get; }

    /// <summary>
    /// Gets the port number.
    /// </summary>
    ushort Port { get; }

    /// <summary>
    /// Gets the SSL connection mode to use when connecting to the PostgreSQL server.
    /// </summary>
    SslMode SslMode { get; }
}
