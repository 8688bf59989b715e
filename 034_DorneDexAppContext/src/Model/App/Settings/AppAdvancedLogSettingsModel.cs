/*
 * Holds the advanced-log settings page: whether advanced logging is enabled, the chosen log level,
 * the log folder path, and the list of all levels to choose from. It keeps a reference to its
 * owning AppSettingsModel, which is required outside design mode. Setters raise PropertyChanging
 * before a store and PropertyChanged after it, and do nothing when the new value compares equal.
 * LogLevel and AllLogLevels are created on first read under SyncRoot with double-checked locking
 * over volatile fields. AppSettingsExt copies the enabled flag, the level's Value and the folder
 * path into the service object.
 */
using System;
using Net.Tortevik.DorneDex.Defs.Model;
using System.Linq;
using DorneDex.App.Context.Model.Common;

namespace DorneDex.App.Context.Model.App.Settings
{
    public class AppAdvancedLogSettingsModel: DataModel
    {
        #region Properties

        public AppAdvancedLogSettingsModel(AppSettingsModel appSettings)
        {
            // A null owner is accepted only in design mode; otherwise it throws
            // ArgumentNullException.
            AppSettings = IsDesignMode ? appSettings : (appSettings ?? throw new ArgumentNullException(nameof(appSettings)));
        }

        public AppAdvancedLogSettingsModel(
            AppSettingsModel appSettings, bool isEnabled, AdvancedLogLevel logLevel, string folderPath) : this(appSettings)
        {
            // The backing fields are written directly, so building from loaded values raises no
            // change events; the AdvancedLogLevel argument is converted implicitly to an
            // EnumModel.
            _isEnabled = isEnabled;
            _logLevel = logLevel;
            _folderPath = folderPath;
        }

        public AppSettingsModel AppSettings { get; }

        #region IsEnabled

        private bool _isEnabled;

        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                if (_isEnabled != value)
                {
                    RaisePropertyChanging(nameof(IsEnabled));
                    _isEnabled = value;
                    RaisePropertyChanged(nameof(IsEnabled));
                }
            }
        }

        #endregion

        #region LogLevel

        /// <summary>
        /// Volatile so that a thread reading outside the lock sees a fully built instance once it
        /// is published.
        /// </summary>
        private volatile EnumModel<AdvancedLogLevel> _logLevel;

        public EnumModel<AdvancedLogLevel> LogLevel
        {
            get
            {
                if (_logLevel == null)
                {
                    lock (SyncRoot)
                    {
                        if (_logLevel == null)
                        {
                            // With no level set, the getter falls back to
                            // default(AdvancedLogLevel), the enum value 0, so the getter never
                            // returns null.
                            _logLevel = new EnumModel<AdvancedLogLevel>(default(AdvancedLogLevel));
                        }
                    }
                }

                return _logLevel;
            }
            set
            {
                // Null throws before the comparison; the != operator decides whether the events
                // fire.
                if (_logLevel != (value ?? throw new ArgumentNullException(nameof(LogLevel))))
                {
                    RaisePropertyChanging(nameof(LogLevel));
                    _logLevel = value;
                    RaisePropertyChanged(nameof(LogLevel));
                }
            }
        }

        #endregion

        #region AllLogLevels

        private volatile EnumModel<AdvancedLogLevel>[] _allLogLevels;

        public EnumModel<AdvancedLogLevel>[] AllLogLevels
        {
            get
            {
                if (_allLogLevels == null)
                {
                    lock (SyncRoot)
                    {
                        if (_allLogLevels == null)
                        {
                            // Built once; every later read returns this same array instance.
                            _allLogLevels = EnumModel<AdvancedLogLevel>.EnumerateModels().ToArray();
                        }
                    }
                }

                return _allLogLevels;
            }
        }

        #endregion

        #region FolderPath

        private string _folderPath;

        public string FolderPath
        {
            get => _folderPath;
            set
            {
                // A plain string comparison, so setting the same path again raises nothing.
                if (_folderPath != value)
                {
                    RaisePropertyChanging(nameof(FolderPath));
                    _folderPath = value;
                    RaisePropertyChanged(nameof(FolderPath));
                }
            }
        }

        #endregion

        #endregion
    }
}
