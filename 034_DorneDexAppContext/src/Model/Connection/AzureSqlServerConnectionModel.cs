/*
 * Holds the editable server name, user name and password of an Azure SQL Server connection on top
 * of the shared connection model. It can start empty, with just an id, name and version, or filled
 * from an AzureSqlCredentialsInfo record from the service contract. Each setter stores a value
 * only when it differs, and raises a changing notification before the store and a changed
 * notification after it. The server name also sets the display Name. ServerName and UserName are
 * checked by ConnectionExt, and every other property goes to the base class.
 */
using PRINORA.Channel.Contract.DataContract;
using System.Collections.Generic;

using Tortevik.SqlServerMeta;

using Net.Tortevik.DorneDex.Tools;

using PRINORA.Channel.Contract.DataContract.Credentials;

namespace DorneDex.App.Context.Model.Connection
{
    using Ext;

    public class AzureSqlServerConnectionModel : AbstractConnectionModel
    {
        #region Private Fields

        private string _serverName;

        private string _userName;

        private System.Security.SecureString _password;

        #endregion

        #region Public Constructors

        public AzureSqlServerConnectionModel(ConnectionId id, string name, int version) : base(global::Tortevik.SqlServerMeta.ServerType.AzureSqlServer, id, name, version)
        {

        }

        public AzureSqlServerConnectionModel() : base(global::Tortevik.SqlServerMeta.ServerType.AzureSqlServer)
        {

        }

        public AzureSqlServerConnectionModel(AzureSqlCredentialsInfo info) : base(global::Tortevik.SqlServerMeta.ServerType.AzureSqlServer, info)
        {
            _serverName = info.ServerName;
            _userName = info.UserName;
            // The contract carries the password as plain text, but it is kept here as a
            // SecureString; ConnectionFactory turns it back into plain text with ToPlainString
            // when the model is saved.
            _password = info.Password.ToSecureString();
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// The connection's name always comes from the server name, so an Azure connection has no
        /// separate name of its own.
        /// </summary>
        protected override string GetName()
        {
            return this.ServerName;
        }

        /// <summary>
        /// Lists ServerName as the single property the name depends on, matching GetName.
        /// </summary>
        protected override IEnumerable<string> EnumeratePropertiesForName()
        {
            yield return nameof(ServerName);
        }

        #endregion

        #region Public Properties

        public string ServerName
        {
            get
            {
                return _serverName;
            }
            set
            {
                if (_serverName != value)
                {
                    RaisePropertyChanging(nameof(ServerName));
                    _serverName = value;
                    RaisePropertyChanged(nameof(ServerName));
                    // Name is updated after the notifications; for example, changing ServerName
                    // from "a" to "b" raises changing and changed for ServerName, then sets Name
                    // to "b".
                    this.Name = _serverName;
                }
            }
        }

        public string UserName
        {
            get
            {
                return _userName;
            }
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

        public System.Security.SecureString Password
        {
            get
            {
                return _password;
            }
            set
            {
                // Compares references, not contents, so assigning a different SecureString
                // instance always raises notifications, even if it holds the same characters.
                if (!ReferenceEquals(_password, value))
                {
                    RaisePropertyChanging(nameof(Password));
                    _password = value;
                    RaisePropertyChanged(nameof(Password));
                }
            }
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Gives the validation message for one property; the server name check also receives
        /// ServerType, so the rule can depend on the kind of server.
        /// </summary>
        protected override string DoGetError(string propertyName)
        {
            switch (propertyName)
            {
                case nameof(ServerName):
                    return ConnectionExt.ValidateConnectionName(this.ServerType, this.ServerName);

                case nameof(UserName):
                    return ConnectionExt.ValidateUserName(this.UserName);

                default:
                    return base.DoGetError(propertyName);
            }
        }

        #endregion
    }
}
