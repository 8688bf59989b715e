/*
 * Registration screen that holds the password an app needs. The password can be seeded at
 * construction without raising notifications.
 */
using System;
using System.Security;
using Net.Tortevik.DorneDex.Tools;
using DorneDex.App.Context.Model.App;


namespace DorneDex.App.Context.Model.Registration
{
    public class AppPasswordNeededModel : AbstractMainSpace
    {
        public AppPasswordNeededModel(AppModel app) : base(app)
        {
        }

        public AppPasswordNeededModel(AppModel app, SecureString password) : this(app)
        {
            _password = password;
        }

        #region properties

        public SecureString Password
        {
            get => _password;
            set
            {
                // Compares contents rather than references, using the current culture. A new
                // SecureString holding the same characters therefore raises no change
                // notifications.
                if (!SecureStringTools.Equals(value, _password, StringComparison.CurrentCulture))
                {
                    RaisePropertyChanging(nameof(Password));

                    _password = value;

                    RaisePropertyChanged(nameof(Password));
                }
            }
        }

        #endregion properties

        #region data

        private SecureString _password;

        #endregion data
    }
}
