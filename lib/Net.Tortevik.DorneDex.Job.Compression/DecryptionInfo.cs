using System.ComponentModel;
using System.Xml.Serialization;
using Net.Tortevik.DorneDex.Job.Business.Interface;

namespace Net.Tortevik.DorneDex.Job.Compression
{
    /// <summary>The password a restore job opens encrypted archives with, stored with the job.</summary>
    public class DecryptionInfo : IDecryptionInfo
    {
        /// <summary>
        /// Off by default; the password is kept while off.
        /// </summary>
        private bool _isDecryptionEnabled;
        private string _password;

        [XmlAttribute("IsDecryptionEnabled")]
        public bool IsDecryptionEnabled
        {
            get => _isDecryptionEnabled;
            set { if (_isDecryptionEnabled != value) { _isDecryptionEnabled = value; RaisePropertyChanged(nameof(IsDecryptionEnabled)); } }
        }

        [XmlAttribute("Password")]
        public string Password
        {
            // Reads never give null; a stored null reads as empty.
            get => _password ?? string.Empty;
            // Raises PropertyChanged only when the value really changes.
            set { if (_password != value) { _password = value; RaisePropertyChanged(nameof(Password)); } }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
