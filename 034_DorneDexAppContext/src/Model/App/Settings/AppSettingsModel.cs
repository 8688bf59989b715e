/*
 * Root model of the app settings screen. It lazily creates one child model per settings page, each
 * holding this instance as its owner, plus the list of page types to pick from. Choosing a type
 * through SelectedAppSettingsType swaps SelectedAppSettings to the matching child through
 * GetSettings. LoadCommand and SaveCommand pass this model to AppController, and Save runs only
 * while IsValid is true. Every lazy member uses double-checked locking over a volatile field with
 * SyncRoot. A child, once created, is reused, so edits made on one page survive a switch to
 * another page.
 */
using System;
using System.Linq;
using DorneDex.App.Context.Controller;
using DorneDex.App.Context.Model.Common;

namespace DorneDex.App.Context.Model.App.Settings
{
    public class AppSettingsModel: DataModel
    {
        #region Properties

        /// <summary>
        /// IsVisible and IsEditing are only stored and announced here; nothing in this class reads
        /// them.
        /// </summary>
        private bool _isVisible;

        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                if (_isVisible != value)
                {
                    RaisePropertyChanging(nameof(IsVisible));
                    _isVisible = value;
                    RaisePropertyChanged(nameof(IsVisible));
                }
            }
        }

        #region SelectedAppSettingsType

        private volatile EnumModel<AppSettingsType> _selectedAppSettingsType;

        public EnumModel<AppSettingsType> SelectedAppSettingsType
        {
            get
            {
                // The first read picks the Security page and also sets SelectedAppSettings, so the
                // two start in agreement without any setter having been called.
                if (_selectedAppSettingsType == null)
                {
                    lock (SyncRoot)
                    {
                        if (_selectedAppSettingsType == null)
                        {
                            // First throws InvalidOperationException if no entry in
                            // AppSettingsTypes has the value Security.
                            _selectedAppSettingsType =
                                AppSettingsTypes.First(x => x.Value == AppSettingsType.Security);

                            // This runs while SyncRoot is held, and GetSettings reaches
                            // AppSecuritySettings, which locks SyncRoot again; C# locks are
                            // reentrant on the same thread, so this does not deadlock.
                            SelectedAppSettings = GetSettings(_selectedAppSettingsType.Value);
                        }
                    }
                }

                return _selectedAppSettingsType;
            }
            set
            {
                // Null throws. A change raises the type's events first, then the events of
                // SelectedAppSettings; for example, choosing General makes SelectedAppSettings the
                // AppGeneralSettings instance.
                if (_selectedAppSettingsType != (value ?? throw new ArgumentNullException(nameof(SelectedAppSettingsType))))
                {
                    RaisePropertyChanging(nameof(SelectedAppSettingsType));
                    _selectedAppSettingsType = value;
                    RaisePropertyChanged(nameof(SelectedAppSettingsType));

                    SelectedAppSettings = GetSettings(_selectedAppSettingsType.Value);
                }
            }
        }

        #endregion

        #region AppSettingsModelType

        private volatile EnumModel<AppSettingsType>[] _appSettingsTypes;

        public EnumModel<AppSettingsType>[] AppSettingsTypes
        {
            get
            {
                if (_appSettingsTypes == null)
                {
                    lock (SyncRoot)
                    {
                        if (_appSettingsTypes == null)
                        {
                            _appSettingsTypes = EnumModel<AppSettingsType>.EnumerateModels().ToArray();
                        }
                    }
                }

                return _appSettingsTypes;
            }
        }

        #endregion

        #region SelectedAppSettings

        /// <summary>
        /// Typed as DataModel so one property can expose any page; it changes only through the type
        /// selection.
        /// </summary>
        private DataModel _selectedSettings;

        public DataModel SelectedAppSettings
        {
            get => _selectedSettings;
            private set
            {
                // Compared by reference, so re-selecting a type that maps to the same child
                // instance raises no events.
                if (!ReferenceEquals(_selectedSettings, value))
                {
                    RaisePropertyChanging(nameof(SelectedAppSettings));
                    _selectedSettings = value;
                    RaisePropertyChanged(nameof(SelectedAppSettings));
                }
            }
        }

        /// <summary>
        /// Only General, Security and AdvancedLog map to a page; any other value throws
        /// ArgumentOutOfRangeException. Each branch goes through the lazy property, so the page is
        /// created on demand.
        /// </summary>
        private DataModel GetSettings(AppSettingsType appSettingsType)
        {
            switch (appSettingsType)
            {
                case AppSettingsType.General:
                    return AppGeneralSettings;
                case AppSettingsType.Security:
                    return AppSecuritySettings;
                case AppSettingsType.AdvancedLog:
                    return AppAdvancedLogSettings;
                default:
                    throw new ArgumentOutOfRangeException(nameof(appSettingsType), appSettingsType,
                        "Unsupported app settings type.");
            }
        }

        #endregion

        #region AppGeneralSettings

        private volatile AppGeneralSettingsModel _appGeneralSettings;

        public AppGeneralSettingsModel AppGeneralSettings
        {
            get
            {
                if (_appGeneralSettings == null)
                {
                    lock (SyncRoot)
                    {
                        if (_appGeneralSettings == null)
                        {
                            // Passing this satisfies the child's non-null owner check.
                            _appGeneralSettings = new AppGeneralSettingsModel(this);
                        }
                    }
                }

                return _appGeneralSettings;
            }
        }

        #endregion

        #region AppSecuritySettings

        private volatile AppSecuritySettingsModel _appSecuritySettings;

        public AppSecuritySettingsModel AppSecuritySettings
        {
            get
            {
                if (_appSecuritySettings == null)
                {
                    lock (SyncRoot)
                    {
                        if (_appSecuritySettings == null)
                        {
                            _appSecuritySettings = new AppSecuritySettingsModel(this);
                        }
                    }
                }

                return _appSecuritySettings;
            }
        }

        #endregion

        #region AppProtectionSettings

        private volatile AppProtectionSettingsModel _appProtectionSettings;

        public AppProtectionSettingsModel AppProtectionSettings
        {
            get
            {
                if (_appProtectionSettings == null)
                {
                    lock (SyncRoot)
                    {
                        if (_appProtectionSettings == null)
                        {
                            // Created like the other pages and read by AppSettingsExt when
                            // building the service data.
                            _appProtectionSettings = new AppProtectionSettingsModel(this);
                        }
                    }
                }

                return _appProtectionSettings;
            }
        }

        #endregion

        #region AppAdvancedLogSettings

        private volatile AppAdvancedLogSettingsModel _appAdvancedLogSettings;

        public AppAdvancedLogSettingsModel AppAdvancedLogSettings
        {
            get
            {
                if (_appAdvancedLogSettings == null)
                {
                    lock (SyncRoot)
                    {
                        if (_appAdvancedLogSettings == null)
                        {
                            _appAdvancedLogSettings = new AppAdvancedLogSettingsModel(this);
                        }
                    }
                }

                return _appAdvancedLogSettings;
            }
        }

        #endregion

        #region LoadCommand

        private volatile AsyncRelayCommand _loadCommand;

        public AsyncRelayCommand LoadCommand
        {
            get
            {
                if (_loadCommand == null)
                {
                    lock (SyncRoot)
                    {
                        if (_loadCommand == null)
                        {
                            // The command parameter x is ignored; the cancellation token comes
                            // from AsyncRelayCommand.
                            _loadCommand = new AsyncRelayCommand(
                                (x, ct) => AppController.LoadAsync(this, ct));
                        }
                    }
                }

                return _loadCommand;
            }
        }

        #endregion

        #region SaveCommand

        private volatile AsyncRelayCommand _saveCommand;

        public AsyncRelayCommand SaveCommand
        {
            get
            {
                if (_saveCommand == null)
                {
                    lock (SyncRoot)
                    {
                        if (_saveCommand == null)
                        {
                            // The second delegate is the can-execute check, so saving is refused
                            // while IsValid is false.
                            _saveCommand = new AsyncRelayCommand(
                                (x, ct) => AppController.SaveAsync(this, ct), x => IsValid);
                        }
                    }
                }

                return _saveCommand;
            }
        }

        #endregion

        #region IsEditing

        private bool _isEditing;

        public bool IsEditing
        {
            get => _isEditing;
            set
            {
                if (_isEditing != value)
                {
                    RaisePropertyChanging(nameof(IsEditing));
                    _isEditing = value;
                    RaisePropertyChanged(nameof(IsEditing));
                }
            }
        }

        #endregion

        #endregion
    }
}
