/*
 * Connection model for an Amazon RDS SQL Server server that holds a server name, a user name and a
 * password. Its Name follows ServerName, because the base class recomputes it through GetName
 * whenever ServerName changes. The credentials-info constructor writes the fields directly,
 * bypassing the setters, so no change notifications are raised while it loads. It also converts
 * the plain password into a SecureString.
 */
using System.Collections.Generic;
using System.Security;
using Net.Tortevik.DorneDex.Tools;
using Tortevik.SqlServerMeta;
using PRINORA.Channel.Contract.DataContract.Credentials;
using DorneDex.App.Context.Model.Connection.Ext;


namespace DorneDex.App.Context.Model.Connection
{
    public class AmazonRdsSqlServerConnectionModel : AbstractConnectionModel
    {
        public AmazonRdsSqlServerConnectionModel(ConnectionId id, string name, int version) : base(global::Tortevik.SqlServerMeta.ServerType.AmazonRdsSqlServer, id, name, version)
        {
        }

        /// <summary>
        /// Creates an empty model with a null id, a null name and version 0.
        /// </summary>
        public AmazonRdsSqlServerConnectionModel() : this(null, null, 0)
        {
        }

        /// <summary>
        /// info must not be null, since the base constructor reads its Id, Name and Version before
        /// this body runs.
        /// </summary>
        public AmazonRdsSqlServerConnectionModel(AmazonRdsSqlCredentialsInfo info) : base(global::Tortevik.SqlServerMeta.ServerType.AmazonRdsSqlServer, info)
        {
            _serverName = info.ServerName;
            _userName = info.UserName;
            _password = SecureStringTools.ToSecureString(info.Password);
        }

        protected override string GetName() => ServerName;

        /// <summary>
        /// ServerName is the only property that drives Name, so editing UserName or Password never
        /// renames the connection.
        /// </summary>
        protected override IEnumerable<string> EnumeratePropertiesForName()
        {
            yield return nameof(ServerName);
        }

        public string ServerName
        {
            get => _serverName;
            set
            {
                if (_serverName != value)
                {
                    RaisePropertyChanging(nameof(ServerName));

                    _serverName = value;

                    RaisePropertyChanged(nameof(ServerName));
                }
            }
        }

        public string UserName
        {
            get => _userName;
            set
            {
                if (_userName != value)
                {
                    RaisePropertyChanging(nameof(UserName));

                    _userName = value;

                    RaisePropertyChanged(nameof(UserName));
                }
            }
        }

        public SecureString Password
        {
            get => _password;
            set
            {
                // Compared by reference, so a different SecureString instance with the same
                // characters still raises change notifications.
                if (!ReferenceEquals(_password, value))
                {
                    RaisePropertyChanging(nameof(Password));

                    _password = value;

                    RaisePropertyChanged(nameof(Password));
                }
            }
        }

        /// <summary>
        /// ServerName is checked against the rules for this ServerType and UserName by its own
        /// check. Password and every other property fall through to the base validation.
        /// </summary>
        protected override string DoGetError(string propertyName)
        {
            switch (propertyName)
            {
                case nameof(ServerName): return ConnectionExt.ValidateConnectionName(ServerType, ServerName);
                case nameof(UserName): return ConnectionExt.ValidateUserName(UserName);
                default: return base.DoGetError(propertyName);
            }
        }

        private string _serverName;

        private string _userName;

        private SecureString _password;
    }
}
