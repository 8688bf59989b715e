/*
 * Holds a job's email notification settings: an on/off flag, separate SMTP settings for success
 * and failure mails, and the condition for failure mails. Each setter raises PropertyChanged only
 * when the value really changes. The three object-valued getters create a default instance on
 * first read when the field is null. Subclasses supply the backup-type collections and the
 * per-type, per-outcome decision that NotificationEnabled forwards to.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using Net.Tortevik.DorneDex.Destination.Annotations;

namespace Net.Tortevik.DorneDex.Job.Core
{
	public abstract class EmailInfoBase : IEmailInfo, INotifyPropertyChanged
	{
		private bool _enabled;
		/// <summary>
		/// Volatile so that a thread reading outside the lock in the getter sees an instance
		/// another thread has fully assigned.
		/// </summary>
		private volatile ISmtpInfo _successMail;
		private volatile ISmtpInfo _failureMail;
		private IFailureMailCondition _sendFailureCondition;
		private readonly object _syncRoot;

		[XmlAttribute("Enabled")]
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

		[XmlElement("SuccessMail")]
		public ISmtpInfo SuccessMail
		{
			get
			{
				if (_successMail == null)
				{
					lock (_syncRoot)
					{
						// Checked again inside the lock so that two threads that both saw null do
						// not each create and store their own instance.
						if (_successMail == null)
						{
							_successMail = new SmtpInfo();
						}
					}
				}
				return _successMail;
			}
			set
			{
				// Compares references rather than Equals, so assigning a distinct but equal object
				// still replaces the field and raises the event.
				if (!ReferenceEquals(_successMail, value))
				{
					_successMail = value;
					RaisePropertyChanged("SuccessMail");
				}
			}
		}

		[XmlElement("FailureMail")]
		public ISmtpInfo FailureMail
		{
			get
			{
				if (_failureMail == null)
				{
					lock (_syncRoot)
					{
						if (_failureMail == null)
						{
							_failureMail = new SmtpInfo();
						}
					}
				}
				return _failureMail;
			}
			set
			{
				if (!ReferenceEquals(_failureMail, value))
				{
					_failureMail = value;
					RaisePropertyChanged("FailureMail");
				}
			}
		}

		[XmlElement("FailureMailCondition")]
		public IFailureMailCondition FailureMailCondition
		{
			get
			{
				if (_sendFailureCondition == null)
				{
					lock (_syncRoot)
					{
						if (_sendFailureCondition == null)
						{
							_sendFailureCondition = new FailureMailCondition();
						}
					}
				}
				return _sendFailureCondition;
			}
			set
			{
				if (!ReferenceEquals(_sendFailureCondition, value))
				{
					_sendFailureCondition = value;
					RaisePropertyChanged("FailureMailCondition");
				}
			}
		}

		protected EmailInfoBase()
		{
			// This lock object is shared by all three lazy getters.
			_syncRoot = new object();
		}
		public abstract System.Collections.Generic.ICollection<IDbBackupType> SuccessBackupTypes { get; set; }
		public abstract System.Collections.Generic.ICollection<IDbBackupType> FailureBackupTypes { get; set; }

		public abstract bool CustomEmailClient();

		/// <summary>
		/// Public wrapper that returns whatever the subclass's DoNotificationEnabled decides.
		/// </summary>
		public bool NotificationEnabled(IDbBackupType backupType, bool isSuccess)
		{
			return DoNotificationEnabled(backupType, isSuccess);
		}

		protected abstract bool DoNotificationEnabled(IDbBackupType backupType, bool isSuccess);

		public event PropertyChangedEventHandler PropertyChanged;
		[NotifyPropertyChangedInvocator]
		protected void RaisePropertyChanged(string propertyName)
		{
			// The handler is copied to a local so that a subscriber removed on another thread
			// between the null check and the call cannot cause a null invocation.
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
