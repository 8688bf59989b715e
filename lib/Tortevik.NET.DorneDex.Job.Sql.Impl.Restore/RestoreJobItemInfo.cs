using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Net.Tortevik.DorneDex.Job.Core.RestoreJob;

namespace Tortevik.NET.DorneDex.Job.Sql.Impl.Restore
{
    /// <summary>
    /// One database a restore job restores, under its own name or renamed, to the latest backup or
    /// to a point in time.
    /// </summary>
    public class RestoreJobItemInfo : IRestoreJobItemInfo, INotifyPropertyChanged
    {
        private string _objectName;
        private string _renameTo;
        private bool? _isUseRenaming;
        private DateTime? _dateTime;

        [XmlAttribute("ObjectName")]
        public string ObjectName
        {
            get => _objectName;
            // Each setter raises PropertyChanged only when the value really changes.
            set { if (_objectName != value) { _objectName = value; RaisePropertyChanged(nameof(ObjectName)); } }
        }

        [XmlAttribute("RenameTo")]
        public string RenameTo
        {
            get => _renameTo;
            set { if (_renameTo != value) { _renameTo = value; RaisePropertyChanged(nameof(RenameTo)); } }
        }

        /// <summary>
        /// XmlSerializer cannot write a nullable value type as an attribute, so the nullable
        /// properties are elements.
        /// </summary>
        [XmlElement("IsUseRenaming")]
        public bool? IsUseRenaming
        {
            get => _isUseRenaming;
            set { if (_isUseRenaming != value) { _isUseRenaming = value; RaisePropertyChanged(nameof(IsUseRenaming)); } }
        }

        /// <summary>The point in time to restore to; null restores the latest backup.</summary>
        [XmlElement("DateTime")]
        public DateTime? DateTime
        {
            get => _dateTime;
            set { if (_dateTime != value) { _dateTime = value; RaisePropertyChanged(nameof(DateTime)); } }
        }

        public override string ToString()
        {
            // Null values print as empty text between the quotes.
            return string.Format("ObjectName: \"{0}\"; RenameTo: \"{1}\"; IsUseRenaming: \"{2}\"; DateTime: \"{3}\"", ObjectName, RenameTo, IsUseRenaming, DateTime);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
