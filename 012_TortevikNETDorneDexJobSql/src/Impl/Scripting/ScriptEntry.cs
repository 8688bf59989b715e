/*
 * Holds one script entry: a command script, a StopOnFailed flag, a timeout and a list of backup
 * object types, serializable to XML and raising PropertyChanged. StopOnFailed and Timeout keep
 * nullable fields, so an unset value reads as its default: true and fifteen minutes. The command
 * script and the backup-type list are created lazily under a lock.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Xml.Serialization;
using Net.Tortevik.DorneDex.Job.Core.Scripting;
using Tortevik.NET.DorneDex.Job.Sql.Annotations;
using Net.Tortevik.DorneDex.Destination.Core;
using Net.Tortevik.BackupCore.XSerialization;

namespace Tortevik.NET.DorneDex.Job.Sql.Impl.Scripting
{
    public class ScriptEntry : IScriptEntry
    {
        private volatile ICommandScript _commandScript;
        private bool? _stopOnFailed;
        public const bool DefaultStopOnFailed = true;

        private TimeSpan? _timeout;
        public static readonly TimeSpan DefaultTimeout = new TimeSpan(0, 15, 0);
        private volatile Collection<IBackupObjectType> _backupTypes;
        private readonly object _syncRoot;


        public ScriptEntry()
        {
            _syncRoot = new object();
        }

        [XmlElement("CommandScript")]
        [XmlDataType(typeof (CommandScript))]
        public ICommandScript CommandScript
        {
            get
            {
                // Creates a CommandScript, the type XmlDataType names for this interface-typed
                // property. The inner check under the lock keeps racing first reads on one
                // instance.
                if (_commandScript == null)
                    lock (_syncRoot)
                        if (_commandScript == null)
                            _commandScript = new CommandScript();

                return _commandScript;
            }
            set
            {
                if (Equals(_commandScript, value))
                    return;

                _commandScript = value;
                RaisePropertyChanged("CommandScript");
            }
        }


        [XmlAttribute("StopOnFailed")]
        public bool StopOnFailed
        {
            get
            {
                // Reads as true until set. The setter stores any value while nothing is stored
                // yet, so assigning true to a fresh entry still raises PropertyChanged even though
                // the read value stays true; a second true is then skipped.
                return _stopOnFailed ?? DefaultStopOnFailed;
            }
            set
            {
                if (!_stopOnFailed.HasValue || _stopOnFailed.Value != value)
                {
                    _stopOnFailed = value;
                    RaisePropertyChanged("StopOnFailed");
                }
            }
        }

        [XmlAttribute("Timeout")]
        public TimeSpan Timeout
        {
            get
            {
                return _timeout ?? DefaultTimeout;
            }
            set
            {
                // The first assignment is always stored, even when it equals the fifteen-minute
                // default. After that, only a different value replaces it.
                if (!_timeout.HasValue || _timeout.Value!=value)
                {
                    _timeout = value;
                }
            }
        }

        [XmlArray("BackupTypes")]
        [XmlArrayItem("BackupType", typeof (BackupObjectType))]
        [XmlDataType(typeof (ObservableCollection<IBackupObjectType>))]
        public Collection<IBackupObjectType> BackupTypes
        {
            get
            {
                if (_backupTypes == null)
                    lock (_syncRoot)
                        if (_backupTypes == null)
                            _backupTypes = new ObservableCollection<IBackupObjectType>();

                return _backupTypes;
            }
            set
            {
                if (Equals(_backupTypes, value))
                    return;
                _backupTypes = value;
                RaisePropertyChanged("BackupTypes");
            }
        }


        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
