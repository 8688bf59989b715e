/*
 * Conditions for sending failure mail: an on/off flag, an optional failure count and an optional
 * interval. Each is marked for both DataContract and XML attribute serialization. Setters raise
 * PropertyChanged only when the value really changes.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using Net.Tortevik.DorneDex.Job.Business.Interface;

namespace Net.Tortevik.DorneDex.Job.Business.Common.Email
{
    [DataContract]
    public class FailureMailCondition : IFailureMailCondition
    {
        private bool _enabled;
        private int? _failureCount;
        private TimeSpan? _interval;

        [DataMember]
        [System.Xml.Serialization.XmlAttribute(nameof(Enabled))]
        public bool Enabled
        {
            get => _enabled;
            set
            {
                if (_enabled != value)
                {
                    _enabled = value;
                    RaisePropertyChanged(nameof(Enabled));
                }
            }
        }

        [DataMember]
        [System.Xml.Serialization.XmlAttribute(nameof(FailureCount))]
        public int? FailureCount
        {
            get => _failureCount;
            set
            {
                // Nullable comparison counts null and null as equal and null against any number as
                // different, so clearing to null notifies once.
                if (_failureCount != value)
                {
                    _failureCount = value;
                    RaisePropertyChanged(nameof(FailureCount));
                }
            }
        }

        [DataMember]
        [System.Xml.Serialization.XmlAttribute(nameof(Interval))]
        public TimeSpan? Interval
        {
            get => _interval;
            set
            {
                if (_interval != value)
                {
                    _interval = value;
                    RaisePropertyChanged(nameof(Interval));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            // The null-conditional call skips the raise when no handler is attached. The method is
            // protected so subclasses can notify for their own properties.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
