/*
 * Backs the app registration form: a secret key kept as a SecureString and a machine name.
 * DoGetError supplies a validation message for each of the two properties. RegisterCommand hands
 * the command parameter, cast to AppModel, to AppRegistrationController for both the action and
 * the can-execute check. The base AbstractMainSpace is built from the same AppModel.
 */
using System;
using System.Security;
using Net.Tortevik.DorneDex.Client.Resources.Data;
using Net.Tortevik.DorneDex.Tools;
using DorneDex.App.Context.Controller;
using DorneDex.App.Context.Model.App;
using DorneDex.App.Context.Model.Common;
using DorneDex.App.Context.Model.Registration;

namespace DorneDex.App.Context.Model.Machine
{
    public class AppRegistrationModel : AbstractMainSpace
    {
        #region Properties

        #region SecretKey

        private SecureString _secretKey;

        public SecureString SecretKey
        {
            get => _secretKey;
            set
            {
                // A SecureString is compared by reference, so assigning a new instance with the
                // same content still raises the events.
                if (!ReferenceEquals(_secretKey, value))
                {
                    RaisePropertyChanging(nameof(SecretKey));
                    _secretKey = value;
                    RaisePropertyChanged(nameof(SecretKey));
                }
            }
        }

        /// <summary>
        /// Returns null when valid; a null or empty key yields the localized empty-key message.
        /// </summary>
        private string ValidateSecretKey() => 
            !SecureStringTools.IsNullOrEmpty(_secretKey) ? null : Strings.Ui_SecretKeyEmptyError;

        #endregion

        #region MachineName

        private string _machineName;

        public string MachineName
        {
            // The first read stores Environment.MachineName into the field without raising events,
            // so the field keeps a value from then on.
            get => _machineName ?? (_machineName = Environment.MachineName);
            set
            {
                if (_machineName != value)
                {
                    RaisePropertyChanging(nameof(MachineName));
                    _machineName = value;
                    RaisePropertyChanged(nameof(MachineName));
                }
            }
        }

        /// <summary>
        /// This reads the field, not the getter, so it reports an empty name until the getter, the
        /// setter or the constructor has filled the field.
        /// </summary>
        private string ValidateMachineName() =>
            !string.IsNullOrEmpty(_machineName) ? null : Strings.Ui_AgentNameEmptyError;

        #endregion

        #region Error

        /// <summary>
        /// Property names other than these two never report an error.
        /// </summary>
        protected override string DoGetError(string propertyName)
        {
            switch (propertyName)
            {
                case nameof(SecretKey):
                    return ValidateSecretKey();
                case nameof(MachineName):
                    return ValidateMachineName();
                default:
                    return null;
            }
        }

        #endregion

        #region RegisterCommand

        private volatile AsyncRelayCommand _registerCommand;

        public AsyncRelayCommand RegisterCommand
        {
            get
            {
                if (_registerCommand == null)
                {
                    lock (SyncRoot)
                    {
                        if (_registerCommand == null)
                        {
                            // The as cast turns a parameter that is not an AppModel into null
                            // before it reaches the controller.
                            _registerCommand = new AsyncRelayCommand(
                                (x, ct) => AppRegistrationController.RegisterAppAsync(x as AppModel, ct), 
                                x => AppRegistrationController.CanRegisterApp(x as AppModel));
                        }
                    }
                }

                return _registerCommand;
            }
        }
        #endregion

        #endregion

        #region Initialization

        public AppRegistrationModel(AppModel app) : base(app)
        {
        }

        /// <summary>
        /// The given name replaces the lazy default; passing null keeps the Environment.MachineName
        /// fallback.
        /// </summary>
        public AppRegistrationModel(AppModel app, string machineName) : this(app)
        {
            _machineName = machineName;
        }

        #endregion
    }
}
