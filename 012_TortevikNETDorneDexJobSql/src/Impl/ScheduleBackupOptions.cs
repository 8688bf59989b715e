/*
 * Carries one backup schedule as XML attributes: an on/off flag, a schedule kind, a repeat
 * interval and a cron expression. Every real change is reported through PropertyChanged. Each
 * constructor fills the fields for one style of schedule: interval-based with the default kind,
 * cron-based, or fully explicit. The kind is stored as nullable, so an object built by the
 * parameterless constructor, which XmlSerializer uses, still reports DefaultScheduleType until a
 * kind is set.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using Net.Tortevik.DorneDex.Job.Annotations;
using Net.Tortevik.DorneDex.Job.Core;
using Net.Tortevik.DorneDex.Job.Business.Common.Scheduler;

namespace Tortevik.NET.DorneDex.Job.Sql.Impl
{
    /// <summary>
    /// Schedule backup options.
    /// </summary>
    public class ScheduleBackupOptions : INotifyPropertyChanged
    {
        private bool _enabled;
        /// <summary>
        /// Null until set or supplied by a constructor; while null, the ScheduleType getter answers
        /// with DefaultScheduleType.
        /// </summary>
        private ScheduleType? _scheduleType;
        /// <summary>
        /// Default scedule type is Daily.
        /// </summary>        
        public const ScheduleType DefaultScheduleType = ScheduleType.Direct;
        private int _interval;
        private string _cron;

        /// <summary>
        /// Leaves every field at its default: disabled, no stored kind, interval 0 and a null Cron.
        /// </summary>
        public ScheduleBackupOptions()
        {
        }

        /// <summary>
        /// Initializes a new instance of the ScheduleBackupOptions class.
        /// </summary>
        public ScheduleBackupOptions(bool enabled, int interval)
        {
            _enabled = enabled;
            _scheduleType = DefaultScheduleType;
            _interval = interval;
            // Cron is set to an empty string rather than left null, so an interval-built object
            // carries no expression.
            _cron = string.Empty;
        }

        /// <summary>
        /// Initializes a new instance of the ScheduleBackupOptions class.
        /// </summary>
        public ScheduleBackupOptions(bool enabled, string cron)
        {
            _enabled = enabled;
            _scheduleType = ScheduleType.Cron;
            // Interval is zeroed, so a cron-built object keeps only the expression.
            _interval = 0;
            _cron = cron;
        }

        public ScheduleBackupOptions(bool enabled, ScheduleType scheduleType, int interval, string cron)
            : this()
        {
            _enabled = enabled;
            _scheduleType = scheduleType;
            _interval = interval;
            _cron = cron;
        }

        [XmlAttribute("Enabled")]
        public bool Enabled
        {
            get
            {
                return _enabled;
            }
            set
            {
                if (_enabled != value)
                {
                    _enabled = value;
                    RaisePropertyChanged("Enabled");
                }
            }
        }

        [XmlAttribute("ScheduleType")]
        public ScheduleType ScheduleType
        {
            get
            {
                return _scheduleType ?? DefaultScheduleType;
            }
            set
            {
                // Raises the notice on the first assignment even when the value equals the
                // default, because no kind was stored yet. For example, a fresh object that reads
                // Direct and is then set to Direct still notifies once.
                if (!_scheduleType.HasValue || (_scheduleType.Value != value))
                {
                    _scheduleType = value;
                    RaisePropertyChanged("ScheduleType");
                }
            }
        }

        [XmlAttribute("Interval")]
        public int Interval
        {
            get
            {
                return _interval;
            }
            set
            {
                if (_interval != value)
                {
                    _interval = value;
                    RaisePropertyChanged("Interval");
                }
            }
        }

        [XmlAttribute("Cron")]
        public string Cron
        {
            get
            {
                return _cron;
            }
            set
            {
                // String != compares by content, so assigning an equal string raises nothing,
                // while null and empty count as different values.
                if (_cron != value)
                {
                    _cron = value;
                    RaisePropertyChanged("Cron");
                }
            }
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        public override string ToString()
        {
            // Reads through the properties, so an unset kind prints as the default and a null Cron
            // prints as an empty value.
            return string.Format("Enabled: \"{0}\"; ScheduleType: \"{1}\"; Interval: \"{2}\"; Cron: \"{3}\"", Enabled, ScheduleType, Interval, Cron);
        }

        #region Implementation of INotifyPropertyChanged

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected void RaisePropertyChanged(string propertyName)
        {
            // Copies the delegate to a local first, so a handler removed by another thread after
            // the null check cannot cause a call on null.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
