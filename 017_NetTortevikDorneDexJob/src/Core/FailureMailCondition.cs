/*
 * Holds the settings for failure mails: an enabled flag plus an optional failure count and an
 * optional interval. All three can be serialized through data contracts and as XML attributes, and
 * each setter raises PropertyChanged only when the value actually changes.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Net.Tortevik.DorneDex.Job.Core
{
	[DataContract]
	public class FailureMailCondition : IFailureMailCondition, INotifyPropertyChanged
	{
		private bool _enabled;
		private int? _failureCount;
		private TimeSpan? _interval;

		[DataMember, XmlAttribute("Enabled")]
		public bool Enabled
		{
			get { return _enabled; }
			set
			{
				if (_enabled != value)
				{
					_enabled = value;
					RaisePropertyChanged("Enabled");
				}
			}
		}

		[DataMember, XmlAttribute("FailureCount")]
		public int? FailureCount
		{
			get { return _failureCount; }
			set
			{
				int? oldValue = _failureCount;
				int? newValue = value;
				// Nullable comparison treats two nulls as equal and null against 5 as different,
				// so clearing a set value raises the event.
				if (oldValue != newValue)
				{
					_failureCount = value;
					RaisePropertyChanged("FailureCount");
				}
			}
		}

		[DataMember, XmlAttribute("Interval")]
		public TimeSpan? Interval
		{
			get { return _interval; }
			set
			{
				TimeSpan? oldValue = _interval;
				TimeSpan? newValue = value;
				if (oldValue != newValue)
				{
					_interval = value;
					RaisePropertyChanged("Interval");
				}
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;
		protected void RaisePropertyChanged(string propertyName)
		{
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
