/*
 * Scheduled-restore settings; at present only whether downloaded files are kept locally. The flag
 * is stored as nullable, reads false when never set, and raises PropertyChanged only when it
 * changes.
 */
using System.ComponentModel;
using System.Xml.Serialization;

using Net.Tortevik.BackupCore.XSerialization;
using Net.Tortevik.DorneDex.Destination.Annotations;

namespace Net.Tortevik.DorneDex.Job.Core.RestoreJob.RestoreJobOption
{
    public class RestoreJobScheduleOptionsInfo : INotifyPropertyChanged
    {
        private bool? _keepFilesLocal;

        [XmlAttribute("KeepFilesLocal")]
        [XmlDefaultValue(false)]
        public bool KeepFilesLocal
        {
            get { return _keepFilesLocal ?? default(bool); }
            set
            {
                // Nullable comparison: explicitly setting false on a never-set value stores it and
                // raises the event.
                if (_keepFilesLocal != value)
                {
                    _keepFilesLocal = value;
                    RaisePropertyChanged(nameof(KeepFilesLocal));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        [NotifyPropertyChangedInvocator]
        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
