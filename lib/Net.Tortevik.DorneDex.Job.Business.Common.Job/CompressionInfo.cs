using System.ComponentModel;
using System.Xml.Serialization;
using Net.Tortevik.DorneDex.Job.Business.Common.Archive;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Net.Tortevik.DorneDex.Job.Compression;
using Xceed.Compression;
using Xceed.Zip;

namespace Net.Tortevik.DorneDex.Job.Business.Common.Job
{
    /// <summary>
    /// A job's archive settings as stored with the job: compression on by default at the normal
    /// level with the internal zip engine; encryption off, WinZip AES 256 when switched on.
    /// </summary>
    public class CompressionInfo : ICompressionInfo
    {
        /// <summary>
        /// Field defaults also hold for settings stored without an attribute, since XmlSerializer
        /// leaves such a member as initialised.
        /// </summary>
        private bool _isCompressionEnabled = true;
        private CompressionLevel _compressionLevel = CompressionLevel.Normal;
        private ArchiveMethod _method = ArchiveMethod.MZip;
        private ArchiveEngine _engine = ArchiveEngine.EInternal;
        private CompressionPriority _priority = CompressionPriority.Normal;
        private string _commandLineOptions;
        private long? _maxFileSize;
        private string _password;
        /// <summary>
        /// Method and strength are kept while encryption is off, so switching it back on restores
        /// them.
        /// </summary>
        private EncryptionMethod _encryptionMethod = EncryptionMethod.WinZipAes;
        private int _encryptionStrength = 256;
        private bool _isEncryptionEnabled;

        [XmlAttribute("IsCompressionEnabled")]
        public bool IsCompressionEnabled
        {
            get => _isCompressionEnabled;
            // Every setter raises PropertyChanged only on a real change; assigning the current
            // value notifies nobody.
            set { if (_isCompressionEnabled != value) { _isCompressionEnabled = value; RaisePropertyChanged(nameof(IsCompressionEnabled)); } }
        }

        /// <summary>
        /// Whether the path gets packed: always a folder; a file when compression is on, or when it is
        /// longer than maxFileLength and must be cut into volumes.
        /// </summary>
        public bool GetIsCompressionEnabled(string path, long? maxFileLength)
        {
            // The stored level goes in as it is and the on/off switch goes separately, so a file
            // may still be packed when compression is off.
            return ArchiverExt.IsNeedToCompress(path, CompressionLevel, maxFileLength, IsCompressionEnabled);
        }

        [XmlAttribute("CompressionLevel")]
        public CompressionLevel CompressionLevel
        {
            get => _compressionLevel;
            set { if (_compressionLevel != value) { _compressionLevel = value; RaisePropertyChanged(nameof(CompressionLevel)); } }
        }

        /// <summary>The level to pack with: None while compression is off.</summary>
        public CompressionLevel GetCompressionLevel()
        {
            // CompressionLevel keeps the chosen level while off, so switching compression back on
            // restores it.
            return IsCompressionEnabled ? CompressionLevel : CompressionLevel.None;
        }

        [XmlAttribute("Method")]
        public ArchiveMethod Method
        {
            get => _method;
            set { if (_method != value) { _method = value; RaisePropertyChanged(nameof(Method)); } }
        }

        [XmlAttribute("Engine")]
        public ArchiveEngine Engine
        {
            get => _engine;
            set { if (_engine != value) { _engine = value; RaisePropertyChanged(nameof(Engine)); } }
        }

        [XmlAttribute("Priority")]
        public CompressionPriority Priority
        {
            get => _priority;
            set { if (_priority != value) { _priority = value; RaisePropertyChanged(nameof(Priority)); } }
        }

        [XmlAttribute("CommandLineOptions")]
        public string CommandLineOptions
        {
            get => _commandLineOptions;
            set { if (_commandLineOptions != value) { _commandLineOptions = value; RaisePropertyChanged(nameof(CommandLineOptions)); } }
        }

        /// <summary>
        /// An element rather than an attribute, because XmlSerializer can't write a long? as an
        /// attribute.
        /// </summary>
        [XmlElement("MaxFileSize")]
        public long? MaxFileSize
        {
            get => _maxFileSize;
            set { if (_maxFileSize != value) { _maxFileSize = value; RaisePropertyChanged(nameof(MaxFileSize)); } }
        }

        [XmlAttribute("Password")]
        public string Password
        {
            // Reads never give null; a stored null reads as empty, while the setter compares
            // against the raw field.
            get => _password ?? string.Empty;
            set { if (_password != value) { _password = value; RaisePropertyChanged(nameof(Password)); } }
        }

        [XmlAttribute("EncryptionMethod")]
        public EncryptionMethod EncryptionMethod
        {
            get => _encryptionMethod;
            set { if (_encryptionMethod != value) { _encryptionMethod = value; RaisePropertyChanged(nameof(EncryptionMethod)); } }
        }

        [XmlAttribute("EncryptionStrength")]
        public int EncryptionStrength
        {
            get => _encryptionStrength;
            set { if (_encryptionStrength != value) { _encryptionStrength = value; RaisePropertyChanged(nameof(EncryptionStrength)); } }
        }

        [XmlAttribute("IsEncryptionEnabled")]
        public bool IsEncryptionEnabled
        {
            get => _isEncryptionEnabled;
            set { if (_isEncryptionEnabled != value) { _isEncryptionEnabled = value; RaisePropertyChanged(nameof(IsEncryptionEnabled)); } }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised on the caller's thread with the property's name; handlers run before the setter
        /// returns.
        /// </summary>
        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
