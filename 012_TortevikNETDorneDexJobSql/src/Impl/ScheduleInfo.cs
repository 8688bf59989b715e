/*
 * Holds a job's backup schedule as an XML-serializable object that raises PropertyChanged: an
 * enabled flag, a start time, option sets for full, differential and transaction-log backups,
 * business days and daily time intervals, plus two members marked obsolete. Each setter returns
 * early on an equal value; otherwise it stores the value and then raises PropertyChanged with the
 * property's name. Reference-typed properties are created lazily on first read under one shared
 * lock. LoadSchedule fetches a job's stored schedule text over a local channel and deserializes it
 * into a new instance.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Xml.Serialization;
using Net.Tortevik.Client.Common;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Job.Annotations;
using Net.Tortevik.DorneDex.Job.Core;
using Net.Tortevik.BackupCore.XSerialization;
using Net.Tortevik.DorneDex.Log;
using Net.Tortevik.DorneDex.Log.Communication;
using Net.Tortevik.DorneDex.Job.Business.Common.Job;
using Net.Tortevik.DorneDex.Job.Business.Common.Scheduler;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Net.Tortevik.DorneDex.Tools;
using Net.Tortevik.DorneDex.Tools.Wcf;
using DorneDex.Destination.Provider.Data;
using Net.Tortevik.DorneDex.Destination.Core;

namespace Tortevik.NET.DorneDex.Job.Sql.Impl {
    public class ScheduleInfo : IScheduleInfo {
        private bool _enabled;
        private DateTime _startAt;
        private volatile ScheduleBackupOptions _fullBackupOptions;
        private volatile ScheduleBackupOptions _diffBackupOptions;
        private volatile ScheduleBackupOptions _logTranBackupOptions;
        private bool _autoDeleteOldDiffLog;
        private volatile KeepInfo _oldDiffLogKeepInfo;
        /// <summary>
        /// One lock shared by every lazy getter and reference-typed setter here. It is created in
        /// the constructor, so it exists before any property is touched, including during XML
        /// deserialization, which goes through the parameterless constructor.
        /// </summary>
        private readonly object _syncRoot;
        private volatile ICollection<BusinessDay> _businessDays;
        private volatile ICollection<TimeInterval> _dailyBusinessTime;

        public ScheduleInfo() {
            _syncRoot = new object();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Does nothing when there are no subscribers. Setters call it only after storing the new
        /// value, so handlers read the updated value.
        /// </summary>
        [NotifyPropertyChangedInvocator]
        protected void RaisePropertyChanged(string propertyName) {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        [XmlAttribute("Enabled")]
        public bool Enabled {
            get { return _enabled; }
            set {
                if (_enabled == value) return;
                _enabled = value;
                RaisePropertyChanged("Enabled");
            }
        }


        [XmlAttribute("StartAt")]
        public DateTime StartAt {
            get { return _startAt; }
            set {
                // DateTime equality compares ticks only. A value that differs from the stored one
                // just in Kind, such as Utc versus Local with equal ticks, counts as unchanged and
                // is not stored.
                if (_startAt == value) return;
                _startAt = value;
                RaisePropertyChanged("StartAt");
            }
        }

        [XmlElement("FullBackup")]
        public ScheduleBackupOptions FullBackupOptions {
            get {
                // Double-checked creation: the outer check skips the lock once a value exists. The
                // inner check stops two threads that both saw null from each creating its own
                // options object, and the fields are volatile so the unlocked read sees a fully
                // built object. After the property is set to null, the next read creates a fresh
                // empty one.
                if (_fullBackupOptions == null)
                    lock (_syncRoot)
                        if (_fullBackupOptions == null) {
                            _fullBackupOptions = new ScheduleBackupOptions();
                        }
                return _fullBackupOptions;
            }
            set {
                // The write happens under the shared lock, but the event is raised after the lock
                // is released, so handlers never run while holding it.
                if (_fullBackupOptions == value) return;
                lock (_syncRoot) {
                    _fullBackupOptions = value;
                }
                RaisePropertyChanged("FullBackupOptions");
            }
        }

        [XmlElement("DiffBackup")]
        public ScheduleBackupOptions DiffBackupOptions {
            get {
                if (_diffBackupOptions == null)
                    lock (_syncRoot)
                        if (_diffBackupOptions == null) {
                            _diffBackupOptions = new ScheduleBackupOptions();
                        }
                return _diffBackupOptions;
            }
            set {
                if (_diffBackupOptions == value) return;
                lock (_syncRoot) {
                    _diffBackupOptions = value;
                }
                RaisePropertyChanged("DiffBackupOptions");
            }
        }

        [XmlElement("LogTranBackup")]
        public ScheduleBackupOptions LogTranBackupOptions {
            get {
                if (_logTranBackupOptions == null)
                    lock (_syncRoot)
                        if (_logTranBackupOptions == null) {
                            _logTranBackupOptions = new ScheduleBackupOptions();
                        }
                return _logTranBackupOptions;
            }
            set {
                if (_logTranBackupOptions == value) return;
                lock (_syncRoot) {
                    _logTranBackupOptions = value;
                }
                RaisePropertyChanged("LogTranBackupOptions");
            }
        }

        [XmlAttribute("AutoDeleteOldDiffLog")]
        [Obsolete]
        public bool AutoDeleteOldDiffLog {
            get { return _autoDeleteOldDiffLog; }
            set {
                if (_autoDeleteOldDiffLog == value) return;
                _autoDeleteOldDiffLog = value;
                RaisePropertyChanged("AutoDeleteOldDiffLog");
            }
        }

        [XmlElement("OldDiffLogKeepInfo")]
        [Obsolete]
        public KeepInfo OldDiffLogKeepInfo {
            get {
                if (_oldDiffLogKeepInfo == null)
                    lock (_syncRoot)
                        if (_oldDiffLogKeepInfo == null) {
                            _oldDiffLogKeepInfo = new KeepInfo();
                        }
                return _oldDiffLogKeepInfo;
            }
            set {
                if (_oldDiffLogKeepInfo == value) return;
                lock (_syncRoot) {
                    _oldDiffLogKeepInfo = value;
                }
                RaisePropertyChanged("OldDiffLogKeepInfo");
            }
        }

        /// <summary>
        /// Uses UsingF on a job-trace channel factory from LocalChannels to call GetScheduleStr for
        /// jobId. It then passes the returned string, with true, to XDataSerializer.LoadInstance.
        /// Nothing here catches failures from the channel call or from deserialization.
        /// </summary>
        public static ScheduleInfo LoadSchedule(JobId jobId) {
            return XDataSerializer.LoadInstance<ScheduleInfo>(LocalChannels.CreateJobTraceChannelFactory()
                .UsingF(f => f.GetScheduleStr(jobId)), true);
        }


        /// <summary>
        /// XmlDataType names ObservableCollection as the concrete type behind the interface, the
        /// same type the getter creates. Added or removed days then raise CollectionChanged on that
        /// collection.
        /// </summary>
        [XmlArray("BusinessDays")]
        [XmlDataType(typeof (ObservableCollection<BusinessDay>))]
        [XmlArrayItem("BusinessDay", typeof (BusinessDay))]
        public ICollection<BusinessDay> BusinessDays {
            get {
                if (_businessDays == null)
                    lock (_syncRoot)
                        if (_businessDays == null) {
                            _businessDays = new ObservableCollection<BusinessDay>();
                        }
                return _businessDays;
            }
            set {
                if (_businessDays == value) return;
                lock (_syncRoot) {
                    _businessDays = value;
                }
                RaisePropertyChanged("BusinessDays");
            }
        }

        /// <summary>
        /// The XML array, the property and the name passed to RaisePropertyChanged are all spelled
        /// DailyBulinessTime, while the field is _dailyBusinessTime. Renaming any of the first
        /// three changes the XML element name or the name listeners receive.
        /// </summary>
        [XmlArray("DailyBulinessTime")]
        [XmlDataType(typeof (ObservableCollection<TimeInterval>))]
        [XmlArrayItem("Interval", typeof (TimeInterval))]
        public ICollection<TimeInterval> DailyBulinessTime {
            get {
                if (_dailyBusinessTime == null)
                    lock (_syncRoot)
                        if (_dailyBusinessTime == null) {
                            _dailyBusinessTime = new ObservableCollection<TimeInterval>();
                        }
                return _dailyBusinessTime;
            }
            set {
                // object.Equals returns early for null-to-null or for the same collection again,
                // and defers to the collection's own Equals otherwise.
                if (Equals(_dailyBusinessTime, value)) return;
                lock (_syncRoot) {
                    _dailyBusinessTime = value;
                }
                RaisePropertyChanged("DailyBulinessTime");
            }
        }
    }
}
