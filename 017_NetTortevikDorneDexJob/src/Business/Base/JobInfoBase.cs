/*
 * Provides the base for a backup job's configuration: identity, type, temp folder, credentials,
 * storage, output naming, compression, destinations, schedule, scripts, triggers and email
 * settings. Every setter stores its value and raises PropertyChanged only when the value differs.
 * Getters for nested objects and collections create a default instance on first read, using a
 * double-checked lock on SyncRoot, so they do not return null. A few values are kept nullable in
 * private fields, so an unset state can yield a default: JobType falls back to Backup and
 * LocalStorageMethod to its enum default. Two methods reach local service channels: one fetches
 * and deserializes the job's credentials, the other asks for the next scheduled run. Subclasses
 * provide DatabaseBackupInfo and may replace the trigger factory.
 */
using Net.Tortevik.BackupCore.XSerialization;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Destination.Annotations;
using Net.Tortevik.DorneDex.Job.Business.Common.Destination;
using Net.Tortevik.DorneDex.Job.Business.Common.Email;
using Net.Tortevik.DorneDex.Job.Business.Common.Folder;
using Net.Tortevik.DorneDex.Job.Business.Common.Job;
using Net.Tortevik.DorneDex.Job.Business.Common.JobScripting;
using Net.Tortevik.DorneDex.Job.Business.Common.Scheduler;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Net.Tortevik.DorneDex.Job.Core;
using Net.Tortevik.DorneDex.Job.Core.Base;
using Net.Tortevik.DorneDex.Job.Core.Scripting;
using Net.Tortevik.DorneDex.Job.Core.Triggers;
using Net.Tortevik.DorneDex.Log.Communication;
using Net.Tortevik.DorneDex.Log.Trace;
using Net.Tortevik.DorneDex.Tools.Wcf;
using DorneDex.Destination.Provider.Data;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Xml.Serialization;
using Net.Tortevik.DorneDex.Log.ClientContent;
using ICollection = System.Collections.ICollection;


namespace Net.Tortevik.DorneDex.Job.Business.Base
{
    /// <summary>
    /// Subclasses must implement DatabaseBackupInfo. They may override CreateJobTriggersFactory.
    /// </summary>
    public abstract class JobInfoBase : IJobInfo
    {
        JobId _id;
        Guid _oid;
        string _name;
        /// <summary>
        /// The field is nullable so that "never assigned" can be told apart from an explicit value.
        /// The getter maps the unset case to Backup.
        /// </summary>
        JobType? _jobType;
        int _version;
        Version _serviceVersion;
        private volatile string _tempFolder;
        private volatile JobCredentials _jobCredentials;
        private volatile IFolderBackupInfo _folderBackupInfo;
        /// <summary>
        /// The field is nullable. The getter returns the enum's default, meaning the zero value,
        /// while it is unset.
        /// </summary>
        LocalStorageMethod? _localStorageMethod;
        private volatile OutputFileFormat _outputFileNameFormat;
        private volatile string _outputFileFormat;
        private volatile ICompressionInfo _compressionInfo;
        private volatile ICollection<JobDestinationData> _destinations;
        private volatile bool _isBackupToSubFolders;
        private volatile IScheduleInfo _scheduleInfo;
        bool? _isPublishWebLog;
        private volatile IJobScripts _jobScripts;
        private volatile ICollection<IJobTrigger> _jobTriggers;
        private volatile IEmailInfo _emailInfo;

        /// <summary>
        /// This lock is protected, so subclasses can share it. It guards the lazy creation of the
        /// nested objects.
        /// </summary>
        protected readonly object SyncRoot;

        public abstract IDatabaseBackupInfo DatabaseBackupInfo { get; set; }

	    /// <summary>
	    /// SyncRoot is assigned here, before any lazy getter can lock on it.
	    /// </summary>
	    protected JobInfoBase()
	    {
	        SyncRoot = new object();
	    }

	    public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected void RaisePropertyChanged(string propertyName)
        {
            // The handler is copied to a local first, so that a concurrent unsubscribe cannot
            // leave a null delegate to invoke.
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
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

        [XmlAttribute("JobType")]
        public JobType JobType
        {
            // A freshly created object reports Backup without storing anything.
            get { return _jobType ?? JobType.Backup; }
            set
            {
                // The first assignment always raises, even for Backup. For example, setting Backup
                // on a new object fires "JobType" although the getter already returned Backup.
                if (!_jobType.HasValue || _jobType.Value != value)
                {
                    _jobType = value;
                    RaisePropertyChanged("JobType");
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
            get { return _serviceVersion; }
            set
            {
                if (_serviceVersion != value)
                {
                    _serviceVersion = value;
                    RaisePropertyChanged("ServiceVersion");
                }
            }
        }

        [XmlAttribute("TempFolder")]
        public string TempFolder
        {
            get { return _tempFolder; }
            set
            {
                if (_tempFolder != value)
                {
                    _tempFolder = value;
                    RaisePropertyChanged("TempFolder");
                }
            }
        }

        [XmlElement("JobCredentials")]
        public JobCredentials JobCredentials
        {
            get
            {
                // This is the double-checked lazy creation: the unlocked check avoids taking the
                // lock once the field is set, and the locked check stops a second instance from
                // being created.
                if (_jobCredentials == null)
                    lock (SyncRoot)
                        if (_jobCredentials == null)
                            _jobCredentials = new JobCredentials();

                return _jobCredentials;
            }
            set
            {
                if (_jobCredentials != value)
                {
                    _jobCredentials = value;
                    RaisePropertyChanged("JobCredentials");
                }
            }
        }

        /// <summary>
        /// Fetches credentials from the service instead of the local JobCredentials property. The
        /// result is not stored in _jobCredentials.
        /// </summary>
        public JobCredentials GetJobCredentials()
        {
            // Without an Id there is nothing to look up, so the method returns null without
            // contacting the service.
            if (Id is null)
                return null;

            // Makes a client-content channel per call and sends the job's Id in a
            // JobCredentialsRequest. It gets back the credentials as a raw serialized string.
            var data = LocalChannels.CreateClientContentChannelFactory().UsingF(client =>
                client.GetJobCredentialsRaw(new JobCredentialsRequest() { JobId = Id }), true, 3, 1000);

            // A null or empty reply becomes an empty JobCredentials. So null is returned only when
            // Id is missing. Any other reply is deserialized with XDataSerializer.
            return string.IsNullOrEmpty(data)
                ? new JobCredentials()
                : XDataSerializer.LoadInstance<JobCredentials>(data, true);
        }



        [XmlElement("FolderBackupInfo")]
        [XmlDataType(typeof(FolderBackupInfo))]
        public IFolderBackupInfo FolderBackupInfo
        {
            get
            {
                if (_folderBackupInfo == null)
                    lock (SyncRoot)
                        if (_folderBackupInfo == null)
                            _folderBackupInfo = new FolderBackupInfo();

                return _folderBackupInfo;
            }
            set
            {
                if (_folderBackupInfo != value)
                {
                    _folderBackupInfo = value;
                    RaisePropertyChanged("FolderBackupInfo");
                }
            }
        }


        [XmlAttribute("LocalStorageMethod")]
        public LocalStorageMethod LocalStorageMethod
        {
            // Returns the enum's zero value until something is assigned.
            get { return _localStorageMethod.GetValueOrDefault(); }
            set
            {
                // Comparing a nullable field with a value treats unset as different from every
                // value. The first assignment therefore raises even when it equals the default the
                // getter already returned.
                if (_localStorageMethod != value)
                {
                    _localStorageMethod = value;
                    RaisePropertyChanged("LocalStorageMethod");
                }
            }
        }

        [XmlAttribute("OutputFileNameFormat")]
        public OutputFileFormat OutputFileNameFormat
        {
            get
            {
                return _outputFileNameFormat;
            }
            set
            {
                if (_outputFileNameFormat != value)
                {
                    _outputFileNameFormat = value;
                    RaisePropertyChanged("OutputFileNameFormat");
                }
            }
        }

        /// <summary>
        /// For storing purposes only; use OutputFileNameFormat
        /// </summary>
        [XmlAttribute("OutputFormat")]
        [Obsolete("Use OutputFileNameFormat", true)]
        public string OutputFormat
        {
            // This string is kept separately from OutputFileNameFormat. Neither setter updates the
            // other.
            get { return _outputFileFormat; }
            set
            {
                // Equals(object, object) compares string contents. Assigning equal text again does
                // not raise PropertyChanged.
                if (!Equals(_outputFileFormat, value))
                {
                    _outputFileFormat = value;
                    RaisePropertyChanged("OutputFormat");
                }
            }
        }

        [XmlElement("CompressionInfo")]
        [XmlDataType(typeof(CompressionInfo))]
        public ICompressionInfo CompressionInfo
        {
            get
            {
                if (_compressionInfo == null)
                    lock (SyncRoot)
                        if (_compressionInfo == null)
                            _compressionInfo = new CompressionInfo();

                return _compressionInfo;
            }
            set
            {
                if (_compressionInfo != value)
                {
                    _compressionInfo = value;
                    RaisePropertyChanged("CompressionInfo");
                }
            }
        }

        public ICollection<JobDestinationData> Destinations
        {
            get
            {
                // The default is an ObservableCollection. Adding or removing items changes that
                // collection but does not raise this class's PropertyChanged; only replacing the
                // whole collection through the setter does.
                if (_destinations == null)
                    lock (SyncRoot)
                        if (_destinations == null)
                            _destinations = new ObservableCollection<JobDestinationData>();

                return _destinations;
            }
            set
            {
                // Equals(object, object) falls back to the collection's own Equals, which is by
                // reference unless that type overrides it.
                if (!Equals(_destinations, value))
                {
                    _destinations = value;
                    RaisePropertyChanged("Destinations");
                }
            }
        }

        [XmlAttribute("IsBackupToSubFolders")]
        public bool IsBackupToSubFolders
        {
            get { return _isBackupToSubFolders; }
            set
            {
                if (_isBackupToSubFolders != value)
                {
                    _isBackupToSubFolders = value;
                    RaisePropertyChanged("IsBackupToSubFolders");
                }
            }
        }

        public IScheduleInfo ScheduleInfo
        {
            get
            {
                // A default ScheduleInfo is created on first read, under the same lock.
                if (_scheduleInfo == null)
                    lock (SyncRoot)
                        if (_scheduleInfo == null)
                            _scheduleInfo = new ScheduleInfo();

                return _scheduleInfo;
            }
            set
            {
                if (_scheduleInfo != value)
                {
                    _scheduleInfo = value;
                    RaisePropertyChanged("ScheduleInfo");
                }
            }
        }       

        [XmlAttribute("IsPublishWebLog")]
        public bool? IsPublishWebLog
        {
            // Unlike JobType, no default is applied here. A null value is stored and returned as
            // it is.
            get { return _isPublishWebLog; }
            set
            {
                if (_isPublishWebLog != value)
                {
                    _isPublishWebLog = value;
                    RaisePropertyChanged("IsPublishWebLog");
                }
            }
        }

        [XmlElement("JobScripts")]
        [XmlDataType(typeof(JobScripts))]
        public IJobScripts JobScripts
        {
            get
            {
                // A default JobScripts is created on first read.
                if (_jobScripts == null)
                    lock (SyncRoot)
                        if (_jobScripts == null)
                            _jobScripts = new JobScripts();

                return _jobScripts;
            }
            set
            {
                if (_jobScripts != value)
                {
                    _jobScripts = value;
                    RaisePropertyChanged("JobScripts");
                }
            }
        }

        /// <summary>
        /// Asks the job trace service for the next run of this job's Id. The service's BackupType
        /// and BackupTime are copied into a SchedulePointInfo as BackupType and RunAt. The method
        /// returns null when the service returns null.
        /// </summary>
        public ISchedulePointInfo GetNextExecution()
        {
            return
                     LocalChannels.CreateJobTraceChannelFactory().UsingF(f =>
                   {
                       var s = f.GetNextExecution(Id);

                       return s !=
                              null
                           ? new
                           SchedulePointInfo { BackupType = s.BackupType, RunAt = s.BackupTime }
                           : null;
                   }, true, 3, 1000);
        }


        public ICollection<IJobTrigger> JobTriggers
        {
            get
            {
                // Like Destinations, the default is an ObservableCollection. Changes to its items
                // do not raise this class's PropertyChanged.
                if (_jobTriggers == null)
                    lock (SyncRoot)
                        if (_jobTriggers == null)
                            _jobTriggers = new ObservableCollection<IJobTrigger>(); ;

                return _jobTriggers;
            }
            set
            {
                if (_jobTriggers != value)
                {
                    _jobTriggers = value;
                    RaisePropertyChanged("JobTriggers");
                }
            }
        }
        /// <summary>
        /// Each call returns a new factory. Subclasses can override this to supply their own.
        /// </summary>
        public virtual IJobTriggersFactory CreateJobTriggersFactory()
        {
            return new JobTriggersFactory();
        }


        [XmlElement("EmailInfo")]
        [XmlDataType(typeof(EmailInfo))]
        public IEmailInfo EmailInfo
        {
            get
            {
                // A default EmailInfo is created on first read, so notification settings are
                // always available to callers.
                if (_emailInfo == null)
                    lock (SyncRoot)
                        if (_emailInfo == null)
                            _emailInfo = new EmailInfo();

                return _emailInfo;
            }
            set
            {
                if (_emailInfo != value)
                {
                    _emailInfo = value;
                    RaisePropertyChanged("EmailInfo");
                }
            }
        }
    }
}
