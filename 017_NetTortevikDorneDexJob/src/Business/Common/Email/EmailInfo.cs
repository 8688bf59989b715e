/*
 * Email notification settings for a job, built on EmailInfoBase. They hold the advanced transport
 * settings and the lists of backup types that trigger mail, and they decide whether one backup
 * result should send a notification. Each property is created lazily with double-checked locking
 * on a shared lock object, so its getter returns an instance rather than null. Setters raise
 * PropertyChanged through the base class.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using NLog;
using Net.Tortevik.BackupCore.XSerialization;
using Net.Tortevik.DorneDex.Job.Business.Base;
using Net.Tortevik.DorneDex.Job.Business.Common.Job;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Net.Tortevik.DorneDex.Provider.Context;

namespace Net.Tortevik.DorneDex.Job.Business.Common.Email
{
    public class EmailInfo : EmailInfoBase
    {
        /// <summary>
        /// The fields are volatile so that a reference assigned inside the lock is seen by threads
        /// that read it outside the lock in the first null check.
        /// </summary>
        private volatile EmailAdvancedSettings _EmailAdvancedSetting;
        private volatile ICollection<IDbBackupType> _successBackupTypes;
        private volatile ICollection<IDbBackupType> _failedBackupTypes;
        private readonly object _syncRoot;

        public EmailInfo() : base()
        {
            _syncRoot = new object();
        }

        [System.Xml.Serialization.XmlElement("EmailAdvancedSettings")]
        [XmlDataType(typeof(EmailAdvancedSettings))]
        public EmailAdvancedSettings EmailAdvancedSetting
        {
            get
            {
                // Even after the setter stores null, the next read creates a fresh default
                // instance.
                if (_EmailAdvancedSetting == null)
                {
                    lock (_syncRoot)
                    {
                        if (_EmailAdvancedSetting == null)
                        {
                            _EmailAdvancedSetting = new EmailAdvancedSettings();
                        }
                    }
                }
                return _EmailAdvancedSetting;
            }
            set
            {
                _EmailAdvancedSetting = value;
                // Unlike the collection setters below, this one raises PropertyChanged even when
                // the same instance is assigned again.
                RaisePropertyChanged(nameof(EmailAdvancedSetting));
            }
        }

        [System.Xml.Serialization.XmlArray("SuccessBackupTypes")]
        [XmlDataType(typeof(ObservableCollection<IDbBackupType>))]
        [System.Xml.Serialization.XmlArrayItem("BackupType", Type = typeof(DbSqlBackupType))]
        public override ICollection<IDbBackupType> SuccessBackupTypes
        {
            get
            {
                if (_successBackupTypes == null)
                {
                    lock (_syncRoot)
                    {
                        if (_successBackupTypes == null)
                        {
                            _successBackupTypes = new ObservableCollection<IDbBackupType>();
                        }
                    }
                }

                return _successBackupTypes;
            }
            set
            {
                // PropertyChanged is raised only when a different collection instance is assigned,
                // not when items change.
                if (!ReferenceEquals(_successBackupTypes, value))
                {
                    _successBackupTypes = value;
                    RaisePropertyChanged(nameof(SuccessBackupTypes));
                }
            }
        }

        [System.Xml.Serialization.XmlArray("FailureBackupTypes")]
        [XmlDataType(typeof(ObservableCollection<IDbBackupType>))]
        [System.Xml.Serialization.XmlArrayItem("BackupType", Type = typeof(DbSqlBackupType))]
        [System.ObsoleteAttribute]
        public override ICollection<IDbBackupType> FailureBackupTypes
        {
            // DoNotificationEnabled does not read this list; failure mail depends only on the
            // failure address.
            get
            {
                if (_failedBackupTypes == null)
                {
                    lock (_syncRoot)
                    {
                        if (_failedBackupTypes == null)
                        {
                            _failedBackupTypes = new ObservableCollection<IDbBackupType>();
                        }
                    }
                }

                return _failedBackupTypes;
            }
            set
            {
                if (!ReferenceEquals(_failedBackupTypes, value))
                {
                    _failedBackupTypes = value;
                    RaisePropertyChanged(nameof(FailureBackupTypes));
                }
            }
        }

        /// <summary>
        /// True for any EmailType other than Automatic. A missing settings object counts as
        /// Automatic.
        /// </summary>
        public override bool CustomEmailClient() => (EmailAdvancedSetting?.EmailType ?? EmailType.Automatic) != EmailType.Automatic;

        /// <summary>
        /// Disabled settings always give false. A success needs a success address. File objects
        /// then always notify. A local service also requires a matching type in SuccessBackupTypes,
        /// while a remote service treats an empty list as every type. For example, a successful
        /// database backup with an empty list notifies remotely but not locally. A failure notifies
        /// whenever a failure address is set, and a success with no success address falls through
        /// to the else branch and gives false.
        /// </summary>
        protected override bool DoNotificationEnabled(IDbBackupType backupType, bool isSuccess)
        {
            Log.Debug("{0}. backupType: \"{1}\"; IsSuccees: \"{2}\"",
                nameof(DoNotificationEnabled), backupType, isSuccess);

            bool result;
            if (Enabled)
            {
                if (isSuccess && !string.IsNullOrEmpty(SuccessMail.AddressTo))
                {
                    var successTypes = SuccessBackupTypes;
                    if (ProductInfo.ProductProvider.EnvironmentInfo.IsServiceLocal)
                    {
                        result = backupType.ObjectType == DbObjectType.File ||
                            successTypes.Any(x => CompareBackupTypes(backupType, x));
                    }
                    else
                    {
                        result = backupType.ObjectType == DbObjectType.File || successTypes.Count == 0 ||
                            successTypes.Any(x => CompareBackupTypes(backupType, x));
                    }
                }
                else
                {
                    result = !isSuccess && !string.IsNullOrEmpty(FailureMail.AddressTo);
                }
            }
            else
            {
                result = false;
            }

            Log.Debug("{0}. Return. Result: \"{1}\"", nameof(DoNotificationEnabled), result);
            return result;
        }

        /// <summary>
        /// Types match by their one-character codes, ignoring case, so 'f' and 'F' are equal.
        /// </summary>
        private bool CompareBackupTypes(IDbBackupType backupType1, IDbBackupType backupType2)
        {
            var bt1Char = backupType1.ToChar();
            var bt2Char = backupType2.ToChar();
            return char.ToUpperInvariant(bt1Char) == char.ToUpperInvariant(bt2Char);
        }

        private static Logger Log => LogManager.GetCurrentClassLogger();
    }
}
