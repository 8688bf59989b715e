/*
 * Restore job options: the kind of restore job plus two nested option groups, one for scheduling
 * and one for log shipping. Both groups are created empty on first read under double-checked
 * locking on a private lock, so callers can read nested settings without null checks. Each setter
 * raises PropertyChanged only on a real change, comparing the groups by reference. An unset job
 * type reads as the enum's zero value.
 */
using System.ComponentModel;
using System.Xml.Serialization;

using Net.Tortevik.BackupCore.XSerialization;
using Net.Tortevik.DorneDex.Destination.Annotations;

using Tortevik.SqlServerMeta.Restore;

namespace Net.Tortevik.DorneDex.Job.Core.RestoreJob.RestoreJobOption
{
    public class RestoreJobOptions : INotifyPropertyChanged
    {
        private RestoreJobType? _restoreJobType;
        private volatile RestoreJobScheduleOptionsInfo _restoreJobScheduleOptions;
        private volatile RestoreJobLogShippingOptionsInfo _restoreJobLogShippingOptions;

        [XmlAttribute("RestoreJobType")]
        [XmlDefaultValue(RestoreJobType.Restore)]
        public RestoreJobType RestoreJobType
        {
            // Reads default(RestoreJobType) when never set.
            get { return _restoreJobType ?? default(RestoreJobType); }
            set
            {
                if (_restoreJobType != value)
                {
                    _restoreJobType = value;
                    RaisePropertyChanged(nameof(RestoreJobType));
                }
            }
        }

        [XmlElement("RestoreJobScheduleOptions")]
        [XmlDataType(typeof(RestoreJobScheduleOptionsInfo))]
        public RestoreJobScheduleOptionsInfo RestoreJobScheduleOptions
        {
            get
            {
                if (_restoreJobScheduleOptions == null)
                {
                    lock (SyncRoot)
                    {
                        // The check inside the lock keeps two first readers from each creating a
                        // group and one overwriting the other.
                        if (_restoreJobScheduleOptions == null)
                        {
                            _restoreJobScheduleOptions = new RestoreJobScheduleOptionsInfo();
                        }
                    }
                }
                return _restoreJobScheduleOptions;
            }
            set
            {
                // Assigning null makes the next read create a fresh, empty group.
                if (!ReferenceEquals(_restoreJobScheduleOptions, value))
                {
                    _restoreJobScheduleOptions = value;
                    RaisePropertyChanged(nameof(RestoreJobScheduleOptions));
                }
            }
        }

        [XmlElement("RestoreJobLogShippingOptions")]
        [XmlDataType(typeof(RestoreJobLogShippingOptionsInfo))]
        public RestoreJobLogShippingOptionsInfo RestoreJobLogShippingOptions
        {
            get
            {
                if (_restoreJobLogShippingOptions == null)
                {
                    lock (SyncRoot)
                    {
                        if (_restoreJobLogShippingOptions == null)
                        {
                            // A fresh group reports StandByReadOnly, false and a zero interval
                            // until changed.
                            _restoreJobLogShippingOptions = new RestoreJobLogShippingOptionsInfo();
                        }
                    }
                }
                return _restoreJobLogShippingOptions;
            }
            set
            {
                if (!ReferenceEquals(_restoreJobLogShippingOptions, value))
                {
                    _restoreJobLogShippingOptions = value;
                    RaisePropertyChanged(nameof(RestoreJobLogShippingOptions));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        [NotifyPropertyChangedInvocator]
        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Although declared last, this field initializer runs when the object is constructed,
        /// before any getter can lock on it.
        /// </summary>
        private object SyncRoot = new object();
    }
}
