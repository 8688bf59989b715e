/*
 * Converts between server types, service contract credential records and the app's connection
 * models. CreateDefault returns an empty model for a ServerType. ToDataModel turns a received
 * credentials record into the matching model, and ToServiceInfo does the reverse for saving:
 * passwords go from SecureString back to plain text, and the SQL Server models split their user
 * name into user and domain. ToItemModel and ToService on ConnectionId convert list entries and
 * ids. Input of a kind that no case handles throws ArgumentOutOfRangeException.
 */
using Tortevik.SqlServerMeta;

using PRINORA.Channel.Contract.DataContract;
using PRINORA.Channel.Contract.DataContract.Credentials;

namespace DorneDex.App.Context.Model.Connection
{
    using Net.Tortevik.DorneDex.Tools;

    using Network.Ext;

    internal static class ConnectionFactory
    {
        #region Internal Methods

        /// <summary>
        /// Each supported type gets a model built with its parameterless constructor; for example,
        /// ServerType.AzureSqlServer gives an AzureSqlServerConnectionModel whose constructor
        /// passes AzureSqlServer to the base. RemoteSqlServer and MySqlServer map to the Network
        /// models, and any other value throws.
        /// </summary>
        internal static AbstractConnectionModel CreateDefault(ServerType serverType)
        {
            switch (serverType)
            {
                case ServerType.LocalSqlServer:
                    return CreateLocalSqlServerConnection();

                case ServerType.AzureSqlServer:
                    return CreateAzureSqlServerConnection();

                case ServerType.RemoteSqlServer:
                    return CreateNetworkSqlServerConnection();

                case ServerType.MySqlServer:
                    return CreateNetworkMySqlServerConnection();

                case ServerType.PhpMyAdminServer:
                    return CreatePhpMyAdminMySqlServerConnection();

                case ServerType.PostgreSql:
                    return CreateNetworkPostgreSqlServerConnection();

                case ServerType.AmazonRdsSqlServer:
                    return CreateAmazonRdsSqlServerConnection();

                default:
                    throw new System.ArgumentOutOfRangeException(paramName: nameof(serverType), actualValue: serverType, message: $"Server type is not supported. Class: \"{typeof(ConnectionFactory)}\".");
            }
        }

        /// <summary>
        /// Builds a lightweight list entry; ConnectionId.Create maps a null contract id to a null
        /// ConnectionId instead of throwing.
        /// </summary>
        public static ConnectionItemModel ToItemModel(this CredentialsShortInfo value)
        {
            return new ConnectionItemModel(value.ServerType, ConnectionId.Create(value.Id), value.Name, value.Version);
        }

        /// <summary>
        /// Copies both ids one to one; callers use model.Id?.ToService(), so a model without an id
        /// sends a null id.
        /// </summary>
        public static CredentialsId ToService(this ConnectionId value)
        {
            return new CredentialsId
            {
                LocalId = value.LocalId,
                GlobalId = value.GlobalId
            };
        }

        #endregion

        #region Private Methods

        private static LocalSqlServerConnectionModel CreateLocalSqlServerConnection()
        {
            return new LocalSqlServerConnectionModel();
        }

        private static AzureSqlServerConnectionModel CreateAzureSqlServerConnection()
        {
            return new AzureSqlServerConnectionModel();
        }

        private static NetworkSqlServerConnectionModel CreateNetworkSqlServerConnection()
        {
            return new NetworkSqlServerConnectionModel();
        }

        private static NetworkMySqlServerConnectionModel CreateNetworkMySqlServerConnection()
        {
            return new NetworkMySqlServerConnectionModel();
        }

        private static PhpMyAdminMySqlServerConnectionModel CreatePhpMyAdminMySqlServerConnection()
        {
            return new PhpMyAdminMySqlServerConnectionModel();
        }

        private static NetworkPostgreSqlServerConnectionModel CreateNetworkPostgreSqlServerConnection()
        {
            return new NetworkPostgreSqlServerConnectionModel();
        }

        private static AmazonRdsSqlServerConnectionModel CreateAmazonRdsSqlServerConnection()
        {
            return new AmazonRdsSqlServerConnectionModel();
        }

        /// <summary>
        /// Cases are tested in order and the first type match wins, so a more derived record type
        /// must come before its base. A null argument matches no type pattern and reaches the
        /// default throw. The pairings do not follow the names exactly: RemoteSqlCredentialsInfo
        /// becomes a NetworkSqlServerConnectionModel, and LocalMySqlCredentialsInfo becomes a
        /// NetworkMySqlServerConnectionModel.
        /// </summary>
        public static AbstractConnectionModel ToDataModel(this CredentialsShortInfo credentialsShort)
        {
            switch (credentialsShort)
            {
                case LocalSqlCredentialsInfo localSqlCredentials:
                    return new LocalSqlServerConnectionModel(localSqlCredentials);

                case AzureSqlCredentialsInfo azureSqlCredentialsInfo:
                    return new AzureSqlServerConnectionModel(azureSqlCredentialsInfo);

                case AmazonRdsSqlCredentialsInfo amazonRdsSqlCredentialsInfo:
                    return new AmazonRdsSqlServerConnectionModel(amazonRdsSqlCredentialsInfo);

                case RemoteSqlCredentialsInfo remoteSqlCredentialsInfo:
                    return new NetworkSqlServerConnectionModel(remoteSqlCredentialsInfo);

                case LocalMySqlCredentialsInfo localMySqlServerConnection:
                    return new NetworkMySqlServerConnectionModel(localMySqlServerConnection);

                case PhpMyAdminCredentialsInfo phpMyAdminCredentialsInfo:
                    return new PhpMyAdminMySqlServerConnectionModel(phpMyAdminCredentialsInfo);

                case PostgreSqlCredentialsInfo postgreSqlCredentialsInfo:
                    return new NetworkPostgreSqlServerConnectionModel(postgreSqlCredentialsInfo);

                default:
                    throw new System.ArgumentOutOfRangeException(paramName: nameof(credentialsShort), actualValue: credentialsShort, message: "The connection credentials is not supported. Class: \"ConnectionFactory\".");
            }
        }

        /// <summary>
        /// The reverse of ToDataModel, with the same ordered type matching; a null model also ends
        /// in the default throw.
        /// </summary>
        public static CredentialsShortInfo ToServiceInfo(this AbstractConnectionModel model)
        {
            switch (model)
            {
                case LocalSqlServerConnectionModel localSqlServerConnection:
                    return ToService(localSqlServerConnection);

                case AzureSqlServerConnectionModel azureSqlServerConnectionModel:
                    return ToService(azureSqlServerConnectionModel);

                case AmazonRdsSqlServerConnectionModel amazonRdsSqlServerConnectionModel:
                    return ToService(amazonRdsSqlServerConnectionModel);

                case NetworkSqlServerConnectionModel networkSqlServerConnection:
                    return ToService(networkSqlServerConnection);

                case NetworkMySqlServerConnectionModel networkMySqlServerConnection:
                    return ToService(networkMySqlServerConnection);

                case PhpMyAdminMySqlServerConnectionModel phpMyAdminMySqlServerConnection:
                    return ToService(phpMyAdminMySqlServerConnection);

                case NetworkPostgreSqlServerConnectionModel networkPostgreSqlServerConnection:
                    return ToService(networkPostgreSqlServerConnection);

                default:
                    throw new System.ArgumentOutOfRangeException(paramName: nameof(model), actualValue: model, message: "The DBMS connection model is not supported. Class: \"ConnectionFactory\".");
            }
        }

        private static LocalSqlCredentialsInfo ToService(this LocalSqlServerConnectionModel model)
        {
            // The single UserName field is split into userName and domain, and the two are sent
            // separately in the record.
            LocalSqlCredentialsInfo.ExtractUserName(model.UserName, out string userName, out string domain);

            // Password stays null when the model has none, because of the null-conditional call.
            return new LocalSqlCredentialsInfo
            {
                Id = model.Id?.ToService(),
                Name = model.Name,
                Encypt = model.Encrypt,
                TrustServerCertificate = model.TrustServerCertificate,
                IsIntegratedSecurity = model.IsIntegratedSecurity,
                UserName = userName,
                Domain = domain,
                Password = model.Password?.ToPlainString(),
                Version = model.Version
            };
        }

        private static AzureSqlCredentialsInfo ToService(this AzureSqlServerConnectionModel model)
        {
            return new AzureSqlCredentialsInfo
            {
                Id = model.Id?.ToService(),
                Name = model.Name,
                ServerName = model.ServerName,
                UserName = model.UserName,
                Password = model.Password?.ToPlainString(),
                Version = model.Version
            };
        }

        private static AmazonRdsSqlCredentialsInfo ToService(this AmazonRdsSqlServerConnectionModel model)
        {
            return new AmazonRdsSqlCredentialsInfo
            {
                Id = model.Id?.ToService(),
                Name = model.Name,
                ServerName = model.ServerName,
                UserName = model.UserName,
                Password = model.Password?.ToPlainString(),
                Version = model.Version
            };
        }

        private static RemoteSqlCredentialsInfo ToService(this NetworkSqlServerConnectionModel model)
        {
            // The remote SQL Server record uses the same split of user name and domain as the
            // local one.
            LocalSqlCredentialsInfo.ExtractUserName(model.UserName, out string userName, out string domain);

            return new RemoteSqlCredentialsInfo
            {
                Id = model.Id?.ToService(),
                Name = model.Name,
                IsIntegratedSecurity = model.IsIntegratedSecurity,
                ServerName = model.ServerName,
                Encypt = model.Encrypt,
                TrustServerCertificate = model.TrustServerCertificate,
                Domain = domain,
                UserName = userName,
                Password = model.Password?.ToPlainString(),
                Timeout = model.Timeout,
                Version = model.Version
            };
        }

        private static LocalMySqlCredentialsInfo ToService(this NetworkMySqlServerConnectionModel model)
        {
            // Only this MySQL record and the PostgreSQL record carry SSH settings; the other
            // records have none.
            return new LocalMySqlCredentialsInfo()
            {
                Id = model.Id?.ToService(),
                Name = model.Name,
                HostName = model.HostName,
                MySqlPort = model.MySqlPort,
                UserName = model.UserName,
                Password = model.Password?.ToPlainString(),
                UseSsh = model.UseSSH,
                SshHostName = model.SSHHostName,
                SshPort = model.SSHPort,
                SshUserName = model.SSHUserName,
                SshAuthenticationMethod = model.SSHAuthenticationMethod.Value.ToAppContract(),
                SshPassword = model.SSHPassword?.ToPlainString(),
                SshPrivateKey = model.SSHPrivateKey?.ToPlainString(),
                SshMappedPort = model.SSHMappedPort,
                Timeout = model.Timeout,
                PathToBinFolder = model.PathToBinFolder,
                Version = model.Version
            };
        }

        private static PhpMyAdminCredentialsInfo ToService(this PhpMyAdminMySqlServerConnectionModel model)
        {
            return new PhpMyAdminCredentialsInfo()
            {
                Id = model.Id?.ToService(),
                Name = model.Name,
                HostName = model.HostName,
                UserName = model.UserName,
                Password = model.Password?.ToPlainString(),
                MySqlInstanceName = model.MySqlInstanceName,
                Version = model.Version
            };
        }

        private static PostgreSqlCredentialsInfo ToService(this NetworkPostgreSqlServerConnectionModel model)
        {
            return new PostgreSqlCredentialsInfo()
            {
                Id = model.Id?.ToService(),
                Name = model.Name,
                ServerName = model.ServerName,
                Port = model.Port,
                UserName = model.UserName,
                Password = model.Password?.ToPlainString(),
                DefaultDatabaseName = model.DefaultDatabaseName,
                SslMode = (PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption.PostgreSql.SslMode)model.SSLMode.Value,
                PasswordSetterType = (PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption.PostgreSql.PostgresqlPasswordSetterType)model.PasswordSetterType.Value,
                PathToBinFolder = model.PathToBinFolder,
                UseSsh = model.UseSSH,
                SshHostName = model.SSHHostName,
                SshPort = model.SSHPort,
                SshUserName = model.SSHUserName,
                SshAuthenticationMethod = model.SSHAuthenticationMethod.Value.ToAppContract(),
                SshPassword = model.SSHPassword?.ToPlainString(),
                SshPrivateKey = model.SSHPrivateKey?.ToPlainString(),
                SshMappedPort = model.SSHMappedPort,
                Version = model.Version
            };
        }
        #endregion
    }
}
