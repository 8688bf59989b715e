/*
 * Holds the SQL job's e-mail notification settings in an XML-serializable form and decides whether
 * a finished backup should trigger a success or a failure message. The advanced settings object
 * and the two backup-type filter lists are created on first read when still null, all under one
 * shared lock. DoNotificationEnabled combines those lists with the inherited enabled flag and
 * recipient addresses to make the choice for each backup type.
 */
namespace Tortevik.NET.DorneDex.Job.Sql.Impl
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Xml.Serialization;
    using global::Net.Tortevik.BackupCore.XSerialization;
    using global::Net.Tortevik.DorneDex.Job.Core;
    using global::Net.Tortevik.DorneDex.Job.Business.Common.Job;
    using global::Net.Tortevik.DorneDex.Job.Business.Interface;
    using global::Net.Tortevik.DorneDex.Job.Business.Base;
    using global::Net.Tortevik.DorneDex.Job.Business.Common.Email;

    /// <summary>
    /// E-mail information.
    /// </summary>
    public class EmailInfo : EmailInfoBase
    {
        /// <summary>
        /// Volatile so that a reference written by one thread is seen by other threads reading it
        /// outside the lock in the double-checked getter; null means the object has not been
        /// created yet.
        /// </summary>
        private volatile EmailAdvancedSettings _EmailAdvancedSetting = null;
              
        private volatile ICollection<IDbBackupType> _successBackupTypes = null;
        private volatile ICollection<IDbBackupType> _failedBackupTypes = null;
        /// <summary>
        /// Single lock shared by all three lazy getters, so a race on the first read creates only
        /// one instance per field.
        /// </summary>
        private readonly object _syncRoot;

        public EmailInfo()
        {
            _syncRoot = new object();
        }

        [XmlElement("EmailAdvancedSettings")]
        [XmlDataType(typeof(EmailAdvancedSettings))]
        public EmailAdvancedSettings EmailAdvancedSetting
        {
            get
            {
                // The first check skips the lock once the object exists. The second check, inside
                // the lock, stops a thread that waited on the lock from replacing the instance
                // another thread just made. Assigning null makes the next read create a fresh
                // default object.
                if (_EmailAdvancedSetting == null)
                {
                    lock (_syncRoot)
                    {
                        if (_EmailAdvancedSetting == null)
                            _EmailAdvancedSetting = new EmailAdvancedSettings();
                    }
                }

                return _EmailAdvancedSetting;
            }

            set
            {
                // Raises the change notice on every assignment, even when the same reference is
                // assigned again, unlike the two collection setters.
                _EmailAdvancedSetting = value;
                RaisePropertyChanged("EmailAdvancedSetting");
            }
        }       

        /// <summary>
        /// Gets backup types for success e-mail notification.
        /// </summary>
        [XmlArray("SuccessBackupTypes")]
        [XmlArrayItem("BackupType", Type = typeof (DbSqlBackupType))]
        [XmlDataType(typeof (ObservableCollection<IDbBackupType>))]
        public override ICollection<IDbBackupType> SuccessBackupTypes
        {
            get
            {
                // Same double-checked creation as EmailAdvancedSetting. An empty list means every
                // backup type qualifies for a success mail.
                if (_successBackupTypes == null)
                {
                    lock (_syncRoot)
                    {
                        if (_successBackupTypes == null)
                            _successBackupTypes = new ObservableCollection<IDbBackupType>();
                    }
                }

                return _successBackupTypes;
            }
            set
            {
                // The notice is raised only when a different collection instance is assigned;
                // edits made inside the list are not reported through this setter.
                if (!ReferenceEquals(_successBackupTypes, value))
                {
                    _successBackupTypes = value;
                    RaisePropertyChanged("SuccessBackupTypes");
                }
            }
        }

        /// <summary>
        /// Gets backup types for failure e-mail notification.
        /// </summary>
        [XmlArray("FailureBackupTypes")]
        [XmlArrayItem("BackupType", Type = typeof (DbSqlBackupType))]
        [XmlDataType(typeof (ObservableCollection<IDbBackupType>))]
        public override ICollection<IDbBackupType> FailureBackupTypes
        {
            get
            {
                // Same lazy creation as the success list, guarded by the same lock.
                if (_failedBackupTypes == null)
                {
                    lock (_syncRoot)
                    {
                        if (_failedBackupTypes == null)
                            _failedBackupTypes = new ObservableCollection<IDbBackupType>();
                    }
                }

                return _failedBackupTypes;
            }
            set
            {
                if (!ReferenceEquals(_failedBackupTypes, value))
                {
                    _failedBackupTypes = value;
                    RaisePropertyChanged("FailureBackupTypes");
                }
            }
        }

        public override bool CustomEmailClient()
        {
            // True only when the advanced settings name an e-mail type other than Automatic; a
            // null settings object counts as Automatic.
            return (EmailAdvancedSetting?.EmailType ?? EmailType.Automatic) != EmailType.Automatic;
        }

        /// <summary>
        /// Defines does notification enabled.
        /// </summary>
        /// <param name="backupType">Backup type.</param>
        /// <param name="isSuccess">Is backup success flag.</param>
        /// <returns>True if notification enabled, otherwise false.</returns>
        protected override bool DoNotificationEnabled(IDbBackupType backupType, bool isSuccess)
        {
            // Because && binds tighter than ?:, each branch first needs the matching outcome flag
            // and a non-empty recipient. A success with no success recipient falls into the second
            // test, where !isSuccess fails, so the result is false. Within a branch, a backup
            // named Full always qualifies, an empty list accepts every type, and otherwise a list
            // entry must match. Example: a success with a recipient set, a list holding a type
            // whose char is 'D', and a backup whose char is 'd' gives true through
            // CompareBackupTypes.
            return Enabled && (isSuccess && !string.IsNullOrEmpty(SuccessMail.AddressTo)
                ? backupType.Name.Equals("Full") || SuccessBackupTypes.Count == 0 || SuccessBackupTypes.Any(t => CompareBackupTypes(backupType, t))
                : (!isSuccess && !string.IsNullOrEmpty(FailureMail.AddressTo)
                    ? backupType.Name.Equals("Full") || FailureBackupTypes.Count == 0 || FailureBackupTypes.Any(t => CompareBackupTypes(backupType, t))
                    : false));
        }

        private bool CompareBackupTypes(IDbBackupType backupType1, IDbBackupType backupType2)
        {
            // Types are matched by their single-character form from ToChar, ignoring case, not by
            // reference or by name.
            var backupShortName1 = backupType1.ToChar();
            var backupShortName2 = backupType2.ToChar();
            return char.ToUpperInvariant(backupShortName1) == char.ToUpperInvariant(backupShortName2);
        }
    }
}
