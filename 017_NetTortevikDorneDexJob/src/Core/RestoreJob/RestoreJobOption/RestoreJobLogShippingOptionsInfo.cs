/*
 * Log-shipping settings of a restore job: how the shipped database is left between restores, and
 * whether and how often to notify. Each setter raises PropertyChanged only on a real change. The
 * mode and the flag use nullable fields, so a value never set reads as its default.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

using Net.Tortevik.BackupCore.XSerialization;
using Net.Tortevik.DorneDex.Destination.Annotations;

using Tortevik.SqlServerMeta.Restore;

namespace Net.Tortevik.DorneDex.Job.Core.RestoreJob.RestoreJobOption
{
    public class RestoreJobLogShippingOptionsInfo : INotifyPropertyChanged
    {
        /// <summary>
        /// Null until assigned; the getter then returns StandByReadOnly.
        /// </summary>
        private LogShippingType? _logShippingType;
        private bool? _notifyMe;
        /// <summary>
        /// Not nullable, so a new instance reads TimeSpan.Zero until set.
        /// </summary>
        private TimeSpan _notifyMeInterval;

        [XmlAttribute("LogShippingType")]
        [XmlDefaultValue(LogShippingType.StandByReadOnly)]
        public LogShippingType LogShippingType
        {
            get { return _logShippingType ?? LogShippingType.StandByReadOnly; }
            set
            {
                if (_logShippingType != value)
                {
                    _logShippingType = value;
                    RaisePropertyChanged(nameof(LogShippingType));
                }
            }
        }

        [XmlAttribute("NotifyMe")]
        [XmlDefaultValue(false)]
        public bool NotifyMe
        {
            // A value never set reads as false; the nullable comparison in the setter still stores
            // and reports an explicit false.
            get { return _notifyMe ?? default(bool); }
            set
            {
                if (_notifyMe != value)
                {
                    _notifyMe = value;
                    RaisePropertyChanged(nameof(NotifyMe));
                }
            }
        }

        [XmlAttribute("NotifyMeInterval")]
        public TimeSpan NotifyMeInterval
        {
            get
            {
                return _notifyMeInterval;
            }
            set
            {
                // TimeSpan compares by value, so assigning an equal interval raises nothing.
                if (_notifyMeInterval != value)
                {
                    _notifyMeInterval = value;
                    RaisePropertyChanged(nameof(NotifyMeInterval));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        [NotifyPropertyChangedInvocator]
        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
