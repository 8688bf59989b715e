using Net.Tortevik.DorneDex.Tools;
using PRINORA.Channel.Contract.DataContract;
using PRINORA.Channel.Contract.DataContract.Credentials;
using DorneDex.App.Context.Model.Connection.Ext;
using System.Collections.Generic;
using System.Security;

namespace DorneDex.App.Context.Model.Connection
{
    public class PhpMyAdminMySqlServerConnectionModel : AbstractConnectionModel
    {      
        private string _hostName;
        /// <summary>
        /// Only the parameterless constructor uses this prefix, as the starting text of a new
        /// connection's host name.
        /// </summary>
        private const string DefaultHostName = "https://";
        private string _userName;
        private SecureString _password;
        private string _mySqlInstanceName;
        private bool _isAdvancedSettingsVisible;
        public PhpMyAdminMySqlServerConnectionModel(ConnectionId id, string name, string mySqlInstanceName, int version)
            : base(Tortevik.SqlServerMeta.ServerType.PhpMyAdminServer, id, name, version)
        {
            _mySqlInstanceName = mySqlInstanceName;
            // Runs after the instance name is stored, so a non-empty name opens the advanced
            // section at once.
            _isAdvancedSettingsVisible = EvaluateIsAdvancedSettingsVisible();
        }
        public PhpMyAdminMySqlServerConnectionModel()
        : base(Tortevik.SqlServerMeta.ServerType.PhpMyAdminServer)
        {
            _hostName = DefaultHostName;
            _isAdvancedSettingsVisible = EvaluateIsAdvancedSettingsVisible();
        }
        public PhpMyAdminMySqlServerConnectionModel(PhpMyAdminCredentialsInfo info)
            : base(Tortevik.SqlServerMeta.ServerType.PhpMyAdminServer, info)
        {
            _hostName = info.HostName;
            _userName = info.UserName;
            _password = info.Password.ToSecureString();
            _isAdvancedSettingsVisible = EvaluateIsAdvancedSettingsVisible();
        }

        protected override string GetName()
        {
            // The display name is the host name alone, which is why EnumeratePropertiesForName
            // lists only HostName.
            return HostName;
        }
        protected override IEnumerable<string> EnumeratePropertiesForName()
        {
            yield return nameof(HostName);
        }
        public string HostName
        {
            get { return _hostName; }
            set
            {
                if (_hostName != value)
                {
                    RaisePropertyChanging(nameof(HostName));
                    _hostName = value;
                    RaisePropertyChanged(nameof(HostName));
                }
            }
        }
        public string UserName
        {
            get { return _userName; }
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
            get { return _password; }
            set
            {
                // Only a different SecureString instance counts as a change; equal contents in a
                // new instance still raise both events.
                if (!ReferenceEquals(_password, value))
                {
                    RaisePropertyChanging(nameof(Password));
                    _password = value;
                    RaisePropertyChanged(nameof(Password));
                }
            }
        }
        public string MySqlInstanceName
        {
            get { return _mySqlInstanceName; }
            set
            {
                if (_mySqlInstanceName != value)
                {
                    RaisePropertyChanging(nameof(MySqlInstanceName));
                    _mySqlInstanceName = value;
                    RaisePropertyChanged(nameof(MySqlInstanceName));
                }
            }
        }
        /// <summary>
        /// Set by the constructors; later changes to MySqlInstanceName do not update it.
        /// </summary>
        public bool IsAdvancedSettingsVisible
        {
            get { return _isAdvancedSettingsVisible; }
            set
            {
                if (_isAdvancedSettingsVisible != value)
                {
                    RaisePropertyChanging(nameof(IsAdvancedSettingsVisible));
                    _isAdvancedSettingsVisible = value;
                    RaisePropertyChanged(nameof(IsAdvancedSettingsVisible));
                }
            }
        }
        private bool EvaluateIsAdvancedSettingsVisible()
        {           
            // Reads the field rather than the property; both null and "" give false.
            return !string.IsNullOrEmpty(_mySqlInstanceName);
        }       
        protected override string DoGetError(string propertyName)
        {
            string result;
            switch (propertyName)
            {
                // The URL check receives ServerType, so the shared validator is told this is a
                // phpMyAdmin connection.
                case nameof(HostName): result = ConnectionExt.ValidateConnectionUrl(ServerType, HostName); break;
                case nameof(UserName): result = ConnectionExt.ValidateUserName(UserName); break;
                default: result = base.DoGetError(propertyName); break;
            }
            return result;
        }
    }
}
