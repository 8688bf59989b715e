/*
 * Holds a password entry together with a flag saying whether a password is required. Both
 * properties report an error when a password is required but empty.
 */
using System;
using System.Security;
using Net.Tortevik.DorneDex.Tools;
using DorneDex.App.Context.Model.Common;
using DorneDex.App.Context.Resources;


namespace DorneDex.App.Context.Model.Security
{
    public class RequestPasswordModel : DataModel
    {
        public RequestPasswordModel()
        {
        }

        /// <summary>
        /// Writes the fields directly, so no change notifications are raised during construction.
        /// </summary>
        public RequestPasswordModel(SecureString password, bool isPasswordRequired)
        {
            _password = password;
            _isPasswordRequired = isPasswordRequired;
        }

        public bool IsPasswordRequired
        {
            get => _isPasswordRequired;
            set
            {
                if (_isPasswordRequired != value)
                {
                    RaisePropertyChanging(nameof(IsPasswordRequired));

                    _isPasswordRequired = value;

                    RaisePropertyChanged(nameof(IsPasswordRequired));
                }
            }
        }

        public SecureString Password
        {
            get => _password;
            set
            {
                // Compares contents rather than references, so a new instance holding the same
                // characters is not treated as a change.
                if (!SecureStringTools.Equals(_password, value, StringComparison.CurrentCulture))
                {
                    RaisePropertyChanging(nameof(Password));

                    _password = value;

                    RaisePropertyChanged(nameof(Password));
                }
            }
        }

        protected override string DoGetError(string propertyName)
        {
            switch (propertyName)
            {
                // Both properties share one rule so that the error appears on either field.
                // Example: IsPasswordRequired true with a null or empty password yields
                // PasswordEmptyError. IsPasswordRequired false yields null whatever the password
                // holds.
                case nameof(IsPasswordRequired):
                case nameof(Password):
                {
                    return _isPasswordRequired && SecureStringTools.IsNullOrEmpty(_password) ? Resource.PasswordEmptyError : null;
                }

                default: return base.DoGetError(propertyName);
            }
        }

        private bool _isPasswordRequired;

        private SecureString _password;
    }
}
