/*
 * Holds a job's backup schedule in a form that XmlSerializer can read and write. The fields are
 * mapped to attributes and elements, and each setter raises PropertyChanged only when the value
 * actually changes. The option objects, keep info and collections are created lazily under
 * _syncRoot with double-checked locking, so their getters never return null. LoadSchedule fetches
 * the schedule XML for a job over a local channel and deserializes it into a new instance.
 * BusinessDay and SchedulePointInfo are the small types the schedule uses.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using Net.Tortevik.BackupCore.XSerialization;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Destination.Core;
using Net.Tortevik.DorneDex.Job.Annotations;
using Net.Tortevik.DorneDex.Job.Business.Common.Job;
using Net.Tortevik.DorneDex.Tools.Wcf;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Net.Tortevik.DorneDex.Log.Communication;
using Net.Tortevik.DorneDex.Tools.Schedule;

using System.ComponentModel;

namespace Net.Tortevik.DorneDex.Job.Business.Common.Scheduler
{
    public class ScheduleInfo: IScheduleInfo, INotifyPropertyChanged
    {
        #region Fields
        private bool _enabled;
        private DateTime _startAt;
        /// <summary>
        /// Matches the XmlDefaultValue(false) on RunMissedBackup, and a new instance starts with
        /// false.
        /// </summary>
        public const bool RunMissedBackup_default = false; private bool _runMissedBackup;
        /// <summary>
        /// These lazily created fields are volatile because their getters read them outside the
        /// lock. A thread that sees a non-null reference therefore sees the fully constructed
        /// object.
        /// </summary>
        private volatile global::Tortevik.NET.DorneDex.Job.Sql.Impl.ScheduleBackupOptions _fullBackupOptions;
        private volatile global::Tortevik.NET.DorneDex.Job.Sql.Impl.ScheduleBackupOptions _diffBackupOptions;
        private volatile global::Tortevik.NET.DorneDex.Job.Sql.Impl.ScheduleBackupOptions _logTranBackupOptions;
        private volatile global::Tortevik.NET.DorneDex.Job.Sql.Impl.ScheduleBackupOptions _incBackupOptions;
        private bool _autoDeleteOldDiffLog;
        private volatile KeepInfo _oldDiffLogKeepInfo;
        /// <summary>
        /// Created in the constructor before any lazy getter can run. All lazy creation and most
        /// setters lock on it.
        /// </summary>
        private readonly object _syncRoot;
        private volatile ICollection<BusinessDay> _businessDays;
        private volatile ICollection<TimeInterval> _dailyBusinessTime;
        public const bool MonthDaysEnabled_default = false;
        /// <summary>
        /// "*" matches the XmlDefaultValue on MonthDays, and the constructor assigns it.
        /// </summary>
        public const string MonthDays_default = "*"; private bool _monthDaysEnabled;
        private string _monthDays;

        #endregion

        #region Properties
        /// <summary>
        /// Raises PropertyChanged only when the value really changes, so assigning the same value
        /// stays silent.
        /// </summary>
        [XmlAttribute(nameof(Enabled))]
        public bool Enabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled != value)
                {
                    _enabled = value;
                    RaisePropertyChanged(nameof(Enabled));
                }
            }
        }

        [XmlAttribute(nameof(StartAt))]
        public DateTime StartAt
        {
            get { return _startAt; }
            set
            {
                if (_startAt != value)
                {
                    _startAt = value;
                    RaisePropertyChanged(nameof(StartAt));
                }
            }
        }

        [XmlAttribute(nameof(RunMissedBackup))][XmlDefaultValue(false)]
        public bool RunMissedBackup
        {
            get { return _runMissedBackup; }
            set
            {
                if (_runMissedBackup != value)
                {
                    _runMissedBackup = value;
                    RaisePropertyChanged(nameof(RunMissedBackup));
                }
            }
        }

        /// <summary>
        /// The getter never returns null. Even after the setter stores null, the next read creates
        /// a fresh ScheduleBackupOptions.
        /// </summary>
        [XmlElement("FullBackup")]
        public global::Tortevik.NET.DorneDex.Job.Sql.Impl.ScheduleBackupOptions FullBackupOptions
        {
            get
            {
                if (_fullBackupOptions == null)
                {
                    lock (_syncRoot)
                    {
                        // The second null check inside the lock means that when two threads both
                        // see null, only the first creates an instance and the second reuses it.
                        if (_fullBackupOptions == null)
                        {
                            _fullBackupOptions = new global::Tortevik.NET.DorneDex.Job.Sql.Impl.ScheduleBackupOptions();
                        }
                    }
                }
                return _fullBackupOptions;
            }
            set
            {
                if (!ReferenceEquals(_fullBackupOptions, value))
                {
                    lock (_syncRoot)
                    {
                        _fullBackupOptions = value;
                    }
                    // The notification is raised after the lock is released, so handlers never run
                    // while _syncRoot is held.
                    RaisePropertyChanged(nameof(FullBackupOptions));
                }
            }
        }

        /// <summary>
        /// Same lazy-creation and notification pattern as FullBackupOptions, serialized as the
        /// DiffBackup element.
        /// </summary>
        [XmlElement("DiffBackup")]
        public global::Tortevik.NET.DorneDex.Job.Sql.Impl.ScheduleBackupOptions DiffBackupOptions
        {
            get
            {
                if (_diffBackupOptions == null)
                {
                    lock (_syncRoot)
                    {
                        if (_diffBackupOptions == null)
                        {
                            _diffBackupOptions = new global::Tortevik.NET.DorneDex.Job.Sql.Impl.ScheduleBackupOptions();
                        }
                    }
                }
                return _diffBackupOptions;
            }
            set
            {
                if (!ReferenceEquals(_diffBackupOptions, value))
                {
                    lock (_syncRoot)
                    {
                        _diffBackupOptions = value;
                    }
                    RaisePropertyChanged(nameof(DiffBackupOptions));
                }
            }
        }

        /// <summary>
        /// Same lazy-creation getter, serialized as the LogTranBackup element.
        /// </summary>
        [XmlElement("LogTranBackup")]
        public global::Tortevik.NET.DorneDex.Job.Sql.Impl.ScheduleBackupOptions LogTranBackupOptions
        {
            get
            {
                if (_logTranBackupOptions == null)
                {
                    lock (_syncRoot)
                    {
                        if (_logTranBackupOptions == null)
                        {
                            _logTranBackupOptions = new global::Tortevik.NET.DorneDex.Job.Sql.Impl.ScheduleBackupOptions();
                        }
                    }
                }
                return _logTranBackupOptions;
            }
            set
            {
                if (!ReferenceEquals(_logTranBackupOptions, value))
                {
                    _logTranBackupOptions = value;
                    RaisePropertyChanged(nameof(LogTranBackupOptions));
                }
            }
        }

        /// <summary>
        /// Same lazy-creation getter, serialized as the IncrementalBackup element.
        /// </summary>
        [XmlElement("IncrementalBackup")]
        public global::Tortevik.NET.DorneDex.Job.Sql.Impl.ScheduleBackupOptions IncBackupOptions
        {
            get
            {
                if (_incBackupOptions == null)
                {
                    lock (_syncRoot)
                    {
                        if (_incBackupOptions == null)
                        {
                            _incBackupOptions = new global::Tortevik.NET.DorneDex.Job.Sql.Impl.ScheduleBackupOptions();
                        }
                    }
                }
                return _incBackupOptions;
            }
            set
            {
                if (!ReferenceEquals(_incBackupOptions, value))
                {
                    _incBackupOptions = value;
                    RaisePropertyChanged(nameof(IncBackupOptions));
                }
            }
        }

        /// <summary>
        /// Marked Obsolete but still read and written as an XML attribute.
        /// </summary>
        [XmlAttribute(nameof(AutoDeleteOldDiffLog))]
        [Obsolete]
        public bool AutoDeleteOldDiffLog
        {
            get { return _autoDeleteOldDiffLog; }
            set
            {
                if (_autoDeleteOldDiffLog != value)
                {
                    _autoDeleteOldDiffLog = value;
                    RaisePropertyChanged(nameof(AutoDeleteOldDiffLog));
                }
            }
        }

        /// <summary>
        /// Marked Obsolete. It is lazily created like the option objects, so it is never null when
        /// read.
        /// </summary>
        [XmlElement(nameof(OldDiffLogKeepInfo))]
        [Obsolete]
        public KeepInfo OldDiffLogKeepInfo
        {
            get
            {
                if (_oldDiffLogKeepInfo == null)
                {
                    lock (_syncRoot)
                    {
                        if (_oldDiffLogKeepInfo == null)
                        {
                            _oldDiffLogKeepInfo = new KeepInfo();
                        }
                    }
                }
                return _oldDiffLogKeepInfo;
            }
            set
            {
                if (!ReferenceEquals(_oldDiffLogKeepInfo, value))
                {
                    lock (_syncRoot)
                    {
                        _oldDiffLogKeepInfo = value;
                    }
                    RaisePropertyChanged(nameof(OldDiffLogKeepInfo));
                }
            }
        }

        /// <summary>
        /// A static helper that touches no instance. The string returned by GetScheduleStr for
        /// jobId through a job trace channel factory is deserialized into a new ScheduleInfo by
        /// XDataSerializer.LoadInstance.
        /// </summary>
        public static ScheduleInfo LoadSchedule([NotNull] JobId jobId)
        {
            return global::DorneDex.Destination.Provider.Data.XDataSerializer
                .LoadInstance<ScheduleInfo>(LocalChannels.CreateJobTraceChannelFactory()
                    .UsingF(f => f.GetScheduleStr(jobId), true, 3, 1000), true);
        }

        /// <summary>
        /// Serialized as a BusinessDays array of BusinessDay items. The getter creates an
        /// ObservableCollection, which matches the XmlDataType.
        /// </summary>
        [XmlArray(nameof(BusinessDays))]
        [XmlDataType(typeof(ObservableCollection<BusinessDay>))]
        [XmlArrayItem("BusinessDay", Type = typeof(BusinessDay))]
        public ICollection<BusinessDay> BusinessDays
        {
            get
            {
                if (_businessDays == null)
                {
                    lock (_syncRoot)
                    {
                        if (_businessDays == null)
                        {
                            _businessDays = new ObservableCollection<BusinessDay>();
                        }
                    }
                }
                return _businessDays;
            }
            set
            {
                if (!ReferenceEquals(_businessDays, value))
                {
                    lock (_syncRoot)
                    {
                        _businessDays = value;
                    }
                    RaisePropertyChanged(nameof(BusinessDays));
                }
            }
        }

        /// <summary>
        /// Serialized as an array of Interval items under the DailyBulinessTime name. The setter
        /// uses Equals rather than ReferenceEquals to decide whether anything changed.
        /// </summary>
        [XmlArray(nameof(DailyBulinessTime))]
        [XmlDataType(typeof(ObservableCollection<TimeInterval>))]
        [XmlArrayItem("Interval", Type = typeof(TimeInterval))]
        public ICollection<TimeInterval> DailyBulinessTime
        {
            get
            {
                if (_dailyBusinessTime == null)
                {
                    lock (_syncRoot)
                    {
                        if (_dailyBusinessTime == null)
                        {
                            _dailyBusinessTime = new ObservableCollection<TimeInterval>();
                        }
                    }
                }
                return _dailyBusinessTime;
            }
            set
            {
                if (!Equals(_dailyBusinessTime, value))
                {
                    lock (_syncRoot)
                    {
                        _dailyBusinessTime = value;
                    }
                    RaisePropertyChanged(nameof(DailyBulinessTime));
                }
            }
        }

        [XmlAttribute(nameof(MonthDaysEnabled))]
        [XmlDefaultValue(false)]
        public bool MonthDaysEnabled
        {
            get => _monthDaysEnabled;
            set
            {
                if (value != _monthDaysEnabled)
                {
                    _monthDaysEnabled = value;
                    RaisePropertyChanged(nameof(MonthDaysEnabled));
                }
            }
        }
        

        /// <summary>
        /// The incoming value is normalized by ScheduleUtils.NormalizeMonthDays before the
        /// comparison. The stored value is always the normalized one, and a change that normalizes
        /// to the current value raises no notification.
        /// </summary>
        [XmlAttribute(nameof(MonthDays))]
        [XmlDefaultValue("*")]
        public string MonthDays
        {
            get => _monthDays;
            set
            {
                var newValue = ScheduleUtils.NormalizeMonthDays(value, true);
                if (newValue != _monthDays)
                {
                    _monthDays = newValue;
                    RaisePropertyChanged(nameof(MonthDays));
                }
            }
        }
        #endregion

        #region ctor
        /// <summary>
        /// _syncRoot must exist before any lazy getter runs. _monthDays is set directly to "*", so
        /// construction skips normalization and raises no event.
        /// </summary>
        public ScheduleInfo()
        {
            _syncRoot = new object();
            _monthDays = MonthDays_default;
        }
        #endregion

        #region Methods
        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// With no subscribers the null-conditional invoke does nothing. Handlers run synchronously
        /// on the thread of the setter that raised the change.
        /// </summary>
        [NotifyPropertyChangedInvocator]
        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
        #endregion
    }

    /// <summary>
    /// One weekday in the business-day list, stored as a DayOfWeek XML attribute. Its parameterless
    /// constructor lets XmlSerializer create instances.
    /// </summary>
    public class BusinessDay : INotifyPropertyChanged
    {
        #region Fields
        private DayOfWeek _dayOfWeek;
        #endregion

        #region Properties
        [XmlAttribute(nameof(DayOfWeek))]
        public DayOfWeek DayOfWeek
        {
            get { return _dayOfWeek; }
            set
            {
                if (_dayOfWeek != value)
                {
                    _dayOfWeek = value;
                    RaisePropertyChanged(nameof(DayOfWeek));
                }
            }
        }
        #endregion

        #region ctor
        public BusinessDay()
        { }

        /// <summary>
        /// Assigns the field directly, so constructing with a day raises no PropertyChanged.
        /// </summary>
        public BusinessDay(DayOfWeek dayOfWeek): this()
        {
            _dayOfWeek = dayOfWeek;
        }
        #endregion

        #region Methods
        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
        #endregion
    }

    /// <summary>
    /// One planned run: when it runs and the backup type as a single character.
    /// </summary>
    public class SchedulePointInfo : ISchedulePointInfo
    {
        #region Properties
        public DateTime RunAt { get; set; }

        public char BackupType { get; set; }
        #endregion
    }
}
