/*
 * Holds the persisted Prinora log settings as XML attributes: whether logging and installation
 * logging are on, the upload and statistics dates, the trace-error and send intervals, the log
 * path and the advanced log level. Each setter stores the value and calls BaseState's
 * OnPropertyChanged with the property name only when the value changes, so listeners see one
 * notification per real change. The copying constructor clones another instance through reflection
 * and then applies the log level it is given.
 */
using System;
using System.Xml.Serialization;
using Net.Tortevik.BackupCore.XSerialization;
using Tortevik.Net.DorneDex.Service.State.States.Business;

namespace Tortevik.Net.DorneDex.Service.State.States
{
    public class PrinoraLogState : BaseState
    {
        /// <summary>
        /// XmlSerializer needs a parameterless constructor to create instances, and declaring the
        /// copying constructor would otherwise remove the implicit one.
        /// </summary>
        public PrinoraLogState()
        {
        }

        /// <summary>
        /// A copy of <paramref name="source"/> (the defaults when null) with the advanced log's
        /// level the app set.
        /// </summary>
        public PrinoraLogState(PrinoraLogState source, PrinoraAdvancedLogLevel prinoraAdvancedLogLevel)
        {
            // With a null source nothing is copied, so every property keeps its field default
            // until the level is applied below.
            if (source != null)
            {
                // GetProperties with no flags returns public properties, including those inherited
                // from BaseState, so each value goes through its setter and raises a change
                // notification wherever it differs from this instance's default.
                foreach (var property in typeof(PrinoraLogState).GetProperties())
                {
                    // Indexers and properties that lack a getter or a setter are skipped, because
                    // GetValue or SetValue cannot copy them without arguments or accessors.
                    if (property.CanRead && property.CanWrite && property.GetIndexParameters().Length == 0)
                        property.SetValue(this, property.GetValue(source));
                }
            }
            // Assigned after the copy so that the caller's level always overrides the copied one;
            // when the two levels match, the setter raises no second notification.
            PrinoraAdvancedLogLevel = prinoraAdvancedLogLevel;
        }

        #region Для входящей версии slq-bak

        /// <summary>
        /// Nullable so that an unset value can be told apart from an explicit false.
        /// </summary>
        private bool? _IsInstallationLogEnabled;

        private bool _Active;
        private DateTime _lastUploadLogDate;
        /// <summary>
        /// Null when no statistics upload date is stored, whereas LastUploadLogDate holds
        /// DateTime.MinValue until it is assigned.
        /// </summary>
        private DateTime? _UploadStatistiDate;
        private DateTime _LastTraceErrorDate;
        private int _IntervalTraceError; //period
        private int _intervalSendLog;

        private string _PathOfLog;

        private PrinoraAdvancedLogLevel _PrinoraAdvancedLogLevel;

        /// <summary>
        /// Делать ли лог установки
        /// </summary>
        [XmlAttribute("IsInstallationLogEnabled")]
        public bool? IsInstallationLogEnabled
        {
            get
            {
                return _IsInstallationLogEnabled;
            }
            set
            {
                if (_IsInstallationLogEnabled != value)
                {
                    _IsInstallationLogEnabled = value;
                    OnPropertyChanged(nameof(IsInstallationLogEnabled));
                }
            }
        }

        /// <summary>
        /// Включено ли ведение логов
        /// </summary>
        [XmlAttribute("Active")]
        public bool Active
        {
            get
            {
                return _Active;
            }
            set
            {
                // The new value is stored before the comparison, but the notification fires only
                // when the old and new values differ, so assigning the same value is silent.
                var oldValue = _Active;
                _Active = value;

                if (oldValue != value)
                {
                    OnPropertyChanged(nameof(Active));
                }
            }
        }

        /// <summary>
        /// Дата последней отправки лога
        /// </summary>
        [XmlAttribute("LastUploadLogDate")]
        public DateTime LastUploadLogDate
        {
            get
            {
                return _lastUploadLogDate;
            }
            set
            {
                var oldValue = _lastUploadLogDate;
                _lastUploadLogDate = value;

                if (oldValue != value)
                {
                    OnPropertyChanged(nameof(LastUploadLogDate));
                }
            }
        }

        /// <summary>
        /// Дата последней отправки статистики
        /// </summary>
        [XmlAttribute("UploadStatisticDate")]
        public DateTime? UploadStatisticDate
        {
            get
            {
                return _UploadStatistiDate;
            }
            set
            {
                var oldValue = _UploadStatistiDate;
                _UploadStatistiDate = value;

                // The lifted comparison treats a change from null to any date, or from a date back
                // to null, as a change and notifies.
                if (oldValue != value)
                {
                    OnPropertyChanged(nameof(UploadStatisticDate));
                }
            }
        }

        /// <summary>
        /// За последнее время произошла ошибка
        /// </summary>
        [XmlAttribute("LastTraceErrorDate")]
        [Obsolete]
        public DateTime LastTraceErrorDate
        {
            get
            {
                return _LastTraceErrorDate;
            }
            set
            {
                var oldValue = _LastTraceErrorDate;
                _LastTraceErrorDate = value;

                if (oldValue != value)
                {
                    OnPropertyChanged(nameof(LastTraceErrorDate));
                }
            }
        }

        /// <summary>
        /// Интервал выгрузки лога при ошибки трассировки в минутах
        /// </summary>
        [XmlAttribute("IntervalTraceError")]
        public int IntervalTraceError
        {
            get
            {
                return _IntervalTraceError;
            }
            // This setter, like the one for IntervalSendLog, has no range check, so zero or
            // negative minutes are stored as given.
            set
            {
                var oldValue = _IntervalTraceError;
                _IntervalTraceError = value;

                if (oldValue != value)
                {
                    OnPropertyChanged(nameof(IntervalTraceError));
                }
            }
        }

        /// <summary>
        ///  Интервал отправки лога в минутах
        /// </summary>
        [XmlAttribute("IntervalSendLog")]
        public int IntervalSendLog
        {
            get
            {
                return _intervalSendLog;
            }
            set
            {
                if (_intervalSendLog != value)
                {
                    _intervalSendLog = value;
                    OnPropertyChanged(nameof(IntervalSendLog));
                }
            }
        }

        /// <summary>
        /// Путь до файла лога
        /// </summary>
        [XmlAttribute("PathOfLog")]
        [Obsolete]
        public string PathOfLog
        {
            get
            {
                return _PathOfLog;
            }
            set
            {
                // The string comparison is by value, so setting an equal string held in a
                // different instance raises no notification.
                if (_PathOfLog != value)
                {
                    _PathOfLog = value;
                    OnPropertyChanged(nameof(PathOfLog));
                }
            }
        }

        [XmlAttribute("PrinoraAdvancedLogLevel")]
        [XmlDefaultValue(PrinoraAdvancedLogLevel.Debug)]
        public PrinoraAdvancedLogLevel PrinoraAdvancedLogLevel
        {
            get
            {
                return _PrinoraAdvancedLogLevel;
            }
            set
            {
                if (_PrinoraAdvancedLogLevel != value)
                {
                    _PrinoraAdvancedLogLevel = value;
                    OnPropertyChanged(nameof(PrinoraAdvancedLogLevel));
                }
            }
        }

        #endregion Для входящей версии slq-bak
    }
}
