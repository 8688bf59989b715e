/*
 * Stores the service's log settings, a log level and a log folder path, as XML attributes. Each
 * setter calls BaseState's OnPropertyChanged with the property name only when the value actually
 * changes.
 */
using System;
using System.Xml.Serialization;
using Net.Tortevik.BackupCore.XSerialization;
using Net.Tortevik.DorneDex.Defs.Model;

namespace Tortevik.Net.DorneDex.Service.State.States
{
    public class DorneDexLogState : BaseState
    {
        #region Для входящей версии slq-bak

        /// <summary>
        /// Nullable so that an instance whose level was never assigned still reads as the enum's
        /// default value through GetValueOrDefault.
        /// </summary>
        private AdvancedLogLevel? _logLevel;
        private string _pathToLogFolder;

        [XmlAttribute("LogLevel")]
        [XmlDefaultValue(AdvancedLogLevel.Off)]
        public AdvancedLogLevel LogLevel
        {
            get
            {
                return _logLevel.GetValueOrDefault();
            }
            set
            {
                var oldValue = _logLevel;
                _logLevel = value;

                // The old value is still nullable, so the very first assignment always notifies,
                // even when it assigns the enum's default value, because null differs from any
                // value.
                if (oldValue != value)
                {
                    OnPropertyChanged("LogLevel");
                }
            }
        }

        /// <summary>
        /// Путь до папки с файлом лога
        /// </summary>
        [XmlAttribute("PathToLogFolder")]
        [Obsolete]
        public string PathToLogFolder
        {
            get
            {
                return _pathToLogFolder;
            }
            set
            {
                if (_pathToLogFolder != value)
                {
                    _pathToLogFolder = value;
                    OnPropertyChanged("PathToLogFolder");
                }
            }
        }

        #endregion Для входящей версии slq-bak
    }
}
