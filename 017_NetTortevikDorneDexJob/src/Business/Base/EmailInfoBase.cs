/*
 * Provides the base for a job's email notification settings, with XML serialization attributes and
 * change notification. Each nested settings object (success mail, failure mail, failure condition
 * and too-long-run alert) is created with its default type the first time it is read. This
 * creation uses a double-checked lock on one shared lock object, so these getters never return
 * null. Setters store the new value and raise PropertyChanged only when the reference differs.
 * Subclasses supply the backup type collections and the actual decision of whether a notification
 * is sent. NotificationEnabled forwards to that decision.
 */
using Net.Tortevik.DorneDex.Job.Annotations;
using Net.Tortevik.DorneDex.Job.Business.Common.Email;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Net.Tortevik.DorneDex.Job.Business.Base
{
    /// <summary>
    /// Обеспечивает Xml сериализацию для <see cref="IEmailInfo"/>
    /// </summary>
    public abstract class EmailInfoBase : IEmailInfo
    {
        /// <summary>
        /// The lock is used only for the lazy creation in the getters. Setters write without taking
        /// it.
        /// </summary>
        private readonly object _syncRoot;

        #region Public properties

        private bool _enabled;
        [XmlAttribute("Enabled")]
        public bool Enabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled != value)
                {
                    _enabled = value;
                    this.RaisePropertyChanged("Enabled");
                }
            }
        }

        /// <summary>
        /// The field is volatile so that the first, unlocked null check in the getter reads the
        /// latest assignment from other threads.
        /// </summary>
        private volatile ISmtpInfo _successMail;
        [XmlElement("SuccessMail")]
        public ISmtpInfo SuccessMail
        {
            get
            {
                // The check is repeated inside the lock so that two threads reading at the same
                // time create only one SmtpInfo. Storing null through the setter makes the next
                // read create a fresh default.
                if (_successMail == null)
                    lock (_syncRoot)
                        if (_successMail == null)
                            _successMail = new SmtpInfo();

                return _successMail;
            }
            set
            {
                // Comparison on an interface type is by reference. Assigning a different object
                // with equal content still raises PropertyChanged.
                if (_successMail != value)
                {
                    _successMail = value;
                    this.RaisePropertyChanged("SuccessMail");
                }
            }
        }


        public abstract ICollection<IDbBackupType> SuccessBackupTypes { get; set; }

        private volatile ISmtpInfo _failureMail;
        [XmlElement("FailureMail")]
        public ISmtpInfo FailureMail
        {
            get
            {
                if (_failureMail == null)
                    lock (_syncRoot)
                        if (_failureMail == null)
                            _failureMail = new SmtpInfo();

                return _failureMail;
            }
            set
            {
                if (_failureMail != value)
                {
                    _failureMail = value;
                    this.RaisePropertyChanged("FailureMail");
                }
            }
        }

        [Obsolete]
        public abstract ICollection<IDbBackupType> FailureBackupTypes { get; set; }

        private IFailureMailCondition _sendFailureCondition;
        [XmlElement("FailureMailCondition")]
        public IFailureMailCondition FailureMailCondition
        {
            get
            {
                // The same lazy pattern applies here, with FailureMailCondition as the default
                // instance.
                if (_sendFailureCondition == null)
                    lock (_syncRoot)
                        if (_sendFailureCondition == null)
                            _sendFailureCondition = new FailureMailCondition();

                return _sendFailureCondition;
            }
            set
            {
                if (_sendFailureCondition != value)
                {
                    _sendFailureCondition = value;
                    this.RaisePropertyChanged("FailureMailCondition");
                }
            }
        }


        private IJobRunsTooLongAlertSettings _jobRunsTooLongAlertSettings;
        [XmlElement("JobRunsTooLongAlertSettings")]
        public IJobRunsTooLongAlertSettings JobRunsTooLongAlertSettings
        {
            get
            {
                // The same lazy pattern applies here. A default JobRunsTooLongAlertSettings is
                // created on first read.
                if (_jobRunsTooLongAlertSettings == null)
                    lock (_syncRoot)
                        if (_jobRunsTooLongAlertSettings == null)
                            _jobRunsTooLongAlertSettings = new JobRunsTooLongAlertSettings();

                return _jobRunsTooLongAlertSettings;
            }
            set
            {
                if (_jobRunsTooLongAlertSettings != value)
                {
                    _jobRunsTooLongAlertSettings = value;
                    this.RaisePropertyChanged("JobRunsTooLongAlertSettings");
                }
            }
        }

        #endregion

        #region ctors

        /// <summary>
        /// The lock object must exist before any getter runs. A lock on a null reference throws.
        /// </summary>
        protected EmailInfoBase()
        {
            this._syncRoot = new object();
        }

        #endregion

        #region method

        public abstract bool CustomEmailClient();

        /// <summary>
        /// This public entry point only delegates to the abstract hook, so each subclass decides
        /// per backup type and outcome.
        /// </summary>
        public bool NotificationEnabled(IDbBackupType backupType, bool isSuccess)
        {
            return this.DoNotificationEnabled(backupType, isSuccess);
        }

        protected abstract bool DoNotificationEnabled(IDbBackupType backupType, bool isSuccess);

        #endregion


        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected void RaisePropertyChanged(string propertyName)
        {
            // Copying the delegate to a local first means an unsubscribe on another thread,
            // between the null check and the call, cannot make the call run on null.
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

    }
}
