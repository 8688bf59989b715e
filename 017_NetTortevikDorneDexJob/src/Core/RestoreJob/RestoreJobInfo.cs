/*
 * Restore job definition, read and written as XML and bound to change listeners. It holds the
 * job's identity, name, versions, notification and script settings, restore options, the list of
 * items to restore, single-object details, decryption settings and the operation type. Each setter
 * compares against the stored value and raises PropertyChanged only when the value really changes.
 * Each section of reference type is created empty on first read under double-checked locking on
 * one shared lock, so readers never get null. Enum and bool settings sit in nullable fields, so a
 * value never set still reads as a fixed default.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

using Net.Tortevik.DorneDex.Job.Core.RestoreJob.RestoreJobOption;
using Net.Tortevik.BackupCore.XSerialization;
using Net.Tortevik.DorneDex.Destination.Annotations;
using Net.Tortevik.DorneDex.Job.Business.Common.Email;
using Net.Tortevik.DorneDex.Job.Business.Common.Job;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Net.Tortevik.DorneDex.Job.Core.RestoreJob.Helpers;
using Tortevik.NET.DorneDex.Job.Sql.Impl.Restore;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Job.Core.Base;
using Net.Tortevik.DorneDex.Job.Business.Common.Notification;
using Net.Tortevik.DorneDex.Job.Compression;

namespace Net.Tortevik.DorneDex.Job.Core.RestoreJob
{
    public class RestoreJobInfo : IRestoreJobInfo, IBaseJobInfo, INotifyPropertyChanged
    {
        #region private fields
        /// <summary>
        /// Backing fields; the volatile ones are the lazily created sections, published to other
        /// threads through the double-checked getters.
        /// </summary>
        private JobId _id;
        private Guid _oid;
        /// <summary>
        /// Null means never set; the getter then reports Backup.
        /// </summary>
        private JobType? _jobType;
        private string _name;
        private int _version;
        private Version _serviceVersion;
        private bool? _isPublishWebLog;
        private volatile IEmailInfo _emailInfo;
        private volatile RestoreJobOptions _restoreJobOptions;
        /// <summary>
        /// Backs RetoreJobInfos; the list is created on first read.
        /// </summary>
        private volatile List<IRestoreJobItemInfo> _retoreJobInfo;
        private volatile IRestoreSingleInfo _restoreSignleInfo;
        private volatile IDecryptionInfo _decryptionInfo;
        private volatile Net.Tortevik.DorneDex.Job.Core.Scripting.IJobScripts _jobScripts;
        /// <summary>
        /// Null means never set; the getter then reports the enum's zero value.
        /// </summary>
        private RestoreOperationType? _restoreOperationType;
        /// <summary>
        /// One lock object shared by every lazy getter in this class; it is created in the
        /// constructor, so it exists before any getter runs.
        /// </summary>
        private readonly object _syncRoot;

        #endregion
        public RestoreJobInfo()
        {
            _syncRoot = new object();
        }

        public JobId Id
        {
            get { return _id; }
            set
            {
                if (_id != value)
                {
                    _id = value;
                    RaisePropertyChanged("Id");
                }
            }
        }

        public Guid Oid
        {
            get { return _oid; }
            set
            {
                if (_oid != value)
                {
                    _oid = value;
                    RaisePropertyChanged("Oid");
                }
            }
        }

        [XmlAttribute("JobType")]
        [XmlDefaultValue(JobType.Backup)]
        public JobType JobType
        {
            get { return _jobType ?? JobType.Backup; }
            set
            {
                if (_jobType != value)
                {
                    _jobType = value;
                    RaisePropertyChanged("JobType");
                }
            }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                if (_name != value)
                {
                    _name = value;
                    RaisePropertyChanged("Name");
                }
            }
        }

        public int Version
        {
            get { return _version; }
            set
            {
                if (_version != value)
                {
                    _version = value;
                    RaisePropertyChanged("Version");
                }
            }
        }

        public Version ServiceVersion
        {
            get => _serviceVersion;
            set
            {
                // System.Version compares by value here, so assigning an equal but distinct
                // Version, such as a second new Version(1, 2), raises no event.
                if (_serviceVersion != value)
                {
                    _serviceVersion = value;
                    RaisePropertyChanged("ServiceVersion");
                }
            }
        }
        /// <summary>
        /// Plain auto-property: changing it raises no PropertyChanged.
        /// </summary>
        public string TempFolder { get; set; }
        public JobCredentials GetJobCredentials()
        {
            // Credentials are built by RestoreJobHelper from this job object on each call; nothing
            // is stored here.
            return RestoreJobHelper.GetJobCredentials(this);
        }

        [XmlAttribute("IsPublishWebLog")]
        public bool? IsPublishWebLog
        {
            get { return _isPublishWebLog; }
            set
            {
                // The nullable comparison treats null and false as different, so setting false on
                // a value never set still stores it and raises the event.
                if (value != _isPublishWebLog)
                {
                    _isPublishWebLog = value;
                    RaisePropertyChanged("IsPublishWebLog");
                }
            }
        }

        [XmlElement("EmailInfo")]
        [XmlDataType(typeof(EmailInfo))]
        public IEmailInfo EmailInfo
        {
            get
            {
                // The first check skips the lock once the instance exists. The second check,
                // inside the lock, stops a thread that waited on the lock from replacing an
                // instance another thread just created.
                if (_emailInfo == null)
                {
                    lock (_syncRoot)
                    {
                        if (_emailInfo == null)
                        {
                            _emailInfo = new EmailInfo();
                        }
                    }
                }
                return _emailInfo;
            }
            set
            {
                // Equality is by reference, so assigning a different but equal object still
                // raises. Assigning null makes the next read create a new empty EmailInfo.
                if (!ReferenceEquals(_emailInfo, value))
                {
                    _emailInfo = value;
                    RaisePropertyChanged("EmailInfo");
                }
            }
        }

        /// <summary>
        /// Scripts run before and after the restore; created empty on first read, like EmailInfo.
        /// </summary>
        [XmlElement("JobScripts")]
        [XmlDataType(typeof(Net.Tortevik.DorneDex.Job.Business.Common.JobScripting.JobScripts))]
        public Net.Tortevik.DorneDex.Job.Core.Scripting.IJobScripts JobScripts
        {
            get
            {
                if (_jobScripts == null)
                {
                    lock (_syncRoot)
                    {
                        if (_jobScripts == null)
                        {
                            _jobScripts = new Net.Tortevik.DorneDex.Job.Business.Common.JobScripting.JobScripts();
                        }
                    }
                }
                return _jobScripts;
            }
            set
            {
                if (!ReferenceEquals(_jobScripts, value))
                {
                    _jobScripts = value;
                    RaisePropertyChanged("JobScripts");
                }
            }
        }

        [XmlElement("RestoreJobOptions")]
        [XmlDataType(typeof(RestoreJobOptions))]
        public RestoreJobOptions RestoreJobOptions
        {
            get
            {
                if (_restoreJobOptions == null)
                {
                    lock (_syncRoot)
                    {
                        if (_restoreJobOptions == null)
                        {
                            // A new instance gets its own SyncRoot and empty sub-options; see
                            // RestoreJobOptions.
                            _restoreJobOptions = new RestoreJobOptions();
                        }
                    }
                }
                return _restoreJobOptions;
            }
            set
            {
                if (!ReferenceEquals(_restoreJobOptions, value))
                {
                    _restoreJobOptions = value;
                    RaisePropertyChanged("RestoreJobOptions");
                }
            }
        }

        /// <summary>
        /// These element names, spelled as given, are what stored job XML contains; changing them
        /// stops older files from loading their items. Each item is read as RestoreJobItemInfo.
        /// </summary>
        [XmlArray("RetoreJobItems")]
        [XmlArrayItem("RetoreJobItem", Type = typeof(RestoreJobItemInfo))]
        [XmlDataType(typeof(List<IRestoreJobItemInfo>))]
        public List<IRestoreJobItemInfo> RetoreJobInfos
        {
            get
            {
                if (_retoreJobInfo == null)
                {
                    lock (_syncRoot)
                    {
                        if (_retoreJobInfo == null)
                        {
                            _retoreJobInfo = new List<IRestoreJobItemInfo>();
                        }
                    }
                }
                return _retoreJobInfo;
            }
            set
            {
                // Only replacing the whole list raises the event; adding or removing items in the
                // existing list does not.
                if (!ReferenceEquals(value, _retoreJobInfo))
                {
                    _retoreJobInfo = value;
                    RaisePropertyChanged("RetoreJobInfos");
                }
            }
        }

        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;
        [NotifyPropertyChangedInvocator]
        protected void RaisePropertyChanged(string propertyName)
        {
            // The null-conditional call reads the delegate once, so a handler removed during the
            // call cannot cause a null reference.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        [XmlElement("RestoreSingleInfo")]
        [XmlDataType(typeof(RestoreSingleInfo))]
        public IRestoreSingleInfo RestoreSingleInfo
        {
            get
            {
                if (_restoreSignleInfo == null)
                {
                    lock (_syncRoot)
                    {
                        if (_restoreSignleInfo == null)
                        {
                            _restoreSignleInfo = new RestoreSingleInfo();
                        }
                    }
                }
                return _restoreSignleInfo;
            }
            set
            {
                if (!ReferenceEquals(_restoreSignleInfo, value))
                {
                    _restoreSignleInfo = value;
                    // Uses nameof, so the event name follows the property name if it is renamed.
                    RaisePropertyChanged(nameof(RestoreSingleInfo));
                }
            }
        }

        [XmlElement("DecryptionInfo")]
        [XmlDataType(typeof(DecryptionInfo))]
        public IDecryptionInfo DecryptionInfo
        {
            get
            {
                if (_decryptionInfo == null)
                {
                    lock (_syncRoot)
                    {
                        if (_decryptionInfo == null)
                        {
                            _decryptionInfo = new DecryptionInfo();
                        }
                    }
                }
                return _decryptionInfo;
            }
            set
            {
                if (!ReferenceEquals(_decryptionInfo, value))
                {
                    _decryptionInfo = value;
                    RaisePropertyChanged("DecryptionInfo");
                }
            }
        }

        [XmlAttribute("RestoreOperationType")]
        [XmlDefaultValue(RestoreOperationType.ByDestination)]
        public RestoreOperationType RestoreOperationType
        {
            // An unset value reads as the enum's zero value through default(RestoreOperationType).
            get { return _restoreOperationType ?? default(RestoreOperationType); }
            set
            {
                if (_restoreOperationType != value)
                {
                    _restoreOperationType = value;
                    RaisePropertyChanged(nameof(RestoreOperationType));
                }
            }
        }
    }
}
