/*
 * Describes one object to restore: its name, the path of the backup file, and an optional new
 * name. Each setter returns early when the value is unchanged and otherwise notifies listeners.
 * The renaming flag is exposed twice: as a plain bool and, through IRestoreObjectInfo, as a
 * nullable bool backed by the same field.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

using Net.Tortevik.BackupCore.XSerialization;
using Net.Tortevik.DorneDex.Destination.Annotations;

namespace Net.Tortevik.DorneDex.Job.Core.RestoreJob
{
    public class RestoreSingleInfo : IRestoreSingleInfo, INotifyPropertyChanged, IRestoreObjectInfo
    {
        private string _objectName;
        private string _pathToFile;
        /// <summary>
        /// Null means never set; both views of the flag then read false.
        /// </summary>
        private bool? _iseUseRenaming;
        private string _renameTo;

        [XmlAttribute("ObjectName")]
        public string ObjectName
        {
            get => _objectName;
            set
            {
                // String equality compares text, so assigning the same text in a new string raises
                // no event.
                if (value == _objectName)
                {
                    return;
                }

                _objectName = value;
                OnPropertyChanged();
            }
        }
        [XmlAttribute("PathToFile")]
        public string PathToFile
        {
            get => _pathToFile;
            set
            {
                if (value == _pathToFile)
                {
                    return;
                }

                _pathToFile = value;
                OnPropertyChanged();
            }
        }

        [XmlAttribute("IsUseRenaming")]
        [XmlDefaultValue(false)]
        public bool IsUseRenaming
        {
            get => _iseUseRenaming ?? default(bool);
            set
            {
                if (_iseUseRenaming == value)
                {
                    return;
                }

                _iseUseRenaming = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Explicit interface view of the same field. Its getter goes through the bool property, so
        /// it never returns null. A null written through it is stored and then reads back as false.
        /// </summary>
        bool? IRestoreObjectInfo.IsUseRenaming
        {
            get => IsUseRenaming;
            set
            {
                if (_iseUseRenaming == value)
                {
                    return;
                }

                _iseUseRenaming = value;
                // The name is given explicitly so listeners see the same property name as for the
                // public setter.
                OnPropertyChanged("IsUseRenaming");
            }
        }

        [XmlAttribute("RenameTo")]
        public string RenameTo
        {
            get => _renameTo;
            set
            {
                if (_renameTo == value)
                {
                    return;
                }

                _renameTo = value;
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
