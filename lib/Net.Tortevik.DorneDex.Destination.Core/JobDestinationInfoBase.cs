using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Xml.Serialization;
using PRINORA.Channel.Contract.DataContract.Destination;

namespace Net.Tortevik.DorneDex.Destination.Core
{
    /// <summary>
    /// Job settings shared by every destination; each destination adds where its Path is kept.
    /// </summary>
    public abstract class JobDestinationInfoBase : IJobDestinationInfo
    {
        private JobDestinationType _jobDestinationType;
        private int _ord;
        /// <summary>
        /// Every reference setting starts non-null, so a new object, or one read from XML without
        /// that element, has it; the setters still accept null.
        /// </summary>
        private Collection<IBackupObjectType> _backupTypes = new Collection<IBackupObjectType>();
        /// <summary>
        /// Both periods start at 0 months and 0 days, which KeepInfo treats as keeping forever.
        /// </summary>
        private IKeepInfo _keepInfo = new KeepInfo();
        private IKeepInfo _incKeepInfo = new KeepInfo();
        private IGfsKeepInfo _gfsKeepInfo = new GfsKeepInfo();
        /// <summary>
        /// By default files are verified and a mismatch counts as an error.
        /// </summary>
        private IVerificationAction _verificationAfterUploading = new VerificationAction();
        private bool _useCleanupScanMode;
        private bool _searchInSubfolders;
        private bool _isUploadSpeedLimitEnabled;
        private int _maxUploadSpeedKilobytesPerSecond;

        /// <summary>
        /// Each destination decides where its path is stored and whether setting it raises
        /// PropertyChanged.
        /// </summary>
        public abstract string Path { get; set; }

        [XmlAttribute("JobDestinationType")]
        public JobDestinationType JobDestinationType
        {
            get => _jobDestinationType;
            set { if (!Equals(_jobDestinationType, value)) { _jobDestinationType = value; RaisePropertyChanged(nameof(JobDestinationType)); } }
        }

        [XmlAttribute("Ord")]
        public int Ord
        {
            get => _ord;
            set { if (_ord != value) { _ord = value; RaisePropertyChanged(nameof(Ord)); } }
        }

        [XmlElement("BackupTypes")]
        public Collection<IBackupObjectType> BackupTypes
        {
            get => _backupTypes;
            // Compared by reference: a new collection with the same items still raises
            // PropertyChanged, while adding or removing items raises nothing.
            set { if (!ReferenceEquals(_backupTypes, value)) { _backupTypes = value; RaisePropertyChanged(nameof(BackupTypes)); } }
        }

        [XmlElement("KeepInfo")]
        public IKeepInfo KeepInfo
        {
            get => _keepInfo;
            set { if (!ReferenceEquals(_keepInfo, value)) { _keepInfo = value; RaisePropertyChanged(nameof(KeepInfo)); } }
        }

        [XmlElement("IncKeepInfo")]
        public IKeepInfo IncKeepInfo
        {
            get => _incKeepInfo;
            set { if (!ReferenceEquals(_incKeepInfo, value)) { _incKeepInfo = value; RaisePropertyChanged(nameof(IncKeepInfo)); } }
        }

        [XmlElement("GfsKeepInfo")]
        public IGfsKeepInfo GfsKeepInfo
        {
            get => _gfsKeepInfo;
            set { if (!ReferenceEquals(_gfsKeepInfo, value)) { _gfsKeepInfo = value; RaisePropertyChanged(nameof(GfsKeepInfo)); } }
        }

        [XmlElement("VerificationAfterUploading")]
        public IVerificationAction VerificationAfterUploading
        {
            get => _verificationAfterUploading;
            set { if (!ReferenceEquals(_verificationAfterUploading, value)) { _verificationAfterUploading = value; RaisePropertyChanged(nameof(VerificationAfterUploading)); } }
        }

        [XmlAttribute("UseCleanupScanMode")]
        public bool UseCleanupScanMode
        {
            get => _useCleanupScanMode;
            set { if (_useCleanupScanMode != value) { _useCleanupScanMode = value; RaisePropertyChanged(nameof(UseCleanupScanMode)); } }
        }

        [XmlAttribute("SearchInSubfolders")]
        public bool SearchInSubfolders
        {
            get => _searchInSubfolders;
            set { if (_searchInSubfolders != value) { _searchInSubfolders = value; RaisePropertyChanged(nameof(SearchInSubfolders)); } }
        }

        [XmlAttribute("IsUploadSpeedLimitEnabled")]
        public bool IsUploadSpeedLimitEnabled
        {
            get => _isUploadSpeedLimitEnabled;
            set { if (_isUploadSpeedLimitEnabled != value) { _isUploadSpeedLimitEnabled = value; RaisePropertyChanged(nameof(IsUploadSpeedLimitEnabled)); } }
        }

        [XmlAttribute("MaxUploadSpeedKilobytesPerSecond")]
        public int MaxUploadSpeedKilobytesPerSecond
        {
            get => _maxUploadSpeedKilobytesPerSecond;
            set { if (_maxUploadSpeedKilobytesPerSecond != value) { _maxUploadSpeedKilobytesPerSecond = value; RaisePropertyChanged(nameof(MaxUploadSpeedKilobytesPerSecond)); } }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Protected so derived classes can raise it for the properties they add.
        /// </summary>
        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public override string ToString()
        {
            return $"{GetType().Name}: Path: \"{Path}\"; Type: \"{JobDestinationType}\"; Ord: {Ord}";
        }
    }
}
