/*
 * Holds the two switches of the app security settings page: whether system scripts may run and
 * whether DBMS scripts may run. It keeps a reference to its owning AppSettingsModel, which must be
 * non-null outside design mode. Each setter raises PropertyChanging and PropertyChanged only when
 * the value actually changes. AppSettingsExt copies both flags into AppSecuritySettingsInfo.
 */
using System;
using DorneDex.App.Context.Model.Common;

namespace DorneDex.App.Context.Model.App.Settings
{
    public class AppSecuritySettingsModel: DataModel
    {
        #region Properties

        public AppSecuritySettingsModel(AppSettingsModel appSettings)
        {
            // Null is tolerated only in design mode; otherwise it throws ArgumentNullException.
            AppSettings = IsDesignMode ? appSettings : (appSettings ?? throw new ArgumentNullException(nameof(appSettings)));
        }

        /// <summary>
        /// Fills the backing fields directly, so building from loaded values raises no change
        /// events.
        /// </summary>
        public AppSecuritySettingsModel(
            AppSettingsModel appSettings, 
            bool allowRunningSystemScripts, bool allowRunningDBMSScripts) : this(appSettings)
        {
            _allowRunningSystemScripts = allowRunningSystemScripts;
            _allowRunningDBMSScripts = allowRunningDBMSScripts;
        }

        public AppSettingsModel AppSettings { get; }

        #region AllowRunningSystemScripts

        private bool _allowRunningSystemScripts;

        public bool AllowRunningSystemScripts
        {
            get => _allowRunningSystemScripts;
            set
            {
                // Equal values return early, so bindings that write back the same value cause no
                // notifications.
                if (_allowRunningSystemScripts != value)
                {
                    RaisePropertyChanging(nameof(AllowRunningSystemScripts));
                    _allowRunningSystemScripts = value;
                    RaisePropertyChanged(nameof(AllowRunningSystemScripts));
                }
            }
        }

        #endregion

        #region AllowRunningDBMSScripts

        private bool _allowRunningDBMSScripts;

        public bool AllowRunningDBMSScripts
        {
            get => _allowRunningDBMSScripts;
            set
            {
                if (_allowRunningDBMSScripts != value)
                {
                    RaisePropertyChanging(nameof(AllowRunningDBMSScripts));
                    _allowRunningDBMSScripts = value;
                    RaisePropertyChanged(nameof(AllowRunningDBMSScripts));
                }
            }
        }

        #endregion

        #endregion
    }
}
