using System.ComponentModel;
using System.Xml.Serialization;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Xceed.Zip;

namespace Net.Tortevik.DorneDex.Job.Compression
{
    /// <summary>How archives are encrypted, apart from their compression: off by default, WinZip AES 256 when on.</summary>
    public class EncryptionInfo : IEncryptionInfo
    {
        private string _password;
        /// <summary>
        /// These defaults also hold for settings stored without the attributes, since XmlSerializer
        /// leaves such members as initialised.
        /// </summary>
        private EncryptionMethod _encryptionMethod = EncryptionMethod.WinZipAes;
        private int _encryptionStrength = 256;
        /// <summary>
        /// Off by default; method, strength and password are kept while off.
        /// </summary>
        private bool _isEncryptionEnabled;

        [XmlAttribute("Password")]
        public string Password
        {
            // Reads never give null, but the setter compares against the raw field, so setting ""
            // over null still raises the event.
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
            // Any int is stored; no range is checked here.
            set { if (_encryptionStrength != value) { _encryptionStrength = value; RaisePropertyChanged(nameof(EncryptionStrength)); } }
        }

        [XmlAttribute("IsEncryptionEnabled")]
        public bool IsEncryptionEnabled
        {
            get => _isEncryptionEnabled;
            set { if (_isEncryptionEnabled != value) { _isEncryptionEnabled = value; RaisePropertyChanged(nameof(IsEncryptionEnabled)); } }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
