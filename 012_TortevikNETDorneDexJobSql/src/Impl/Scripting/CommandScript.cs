/*
 * Holds one script as a script type plus its text as a list of lines, written to XML as a
 * ScriptType attribute and a Text array of Line elements. The Text list is created lazily on first
 * read, and both setters skip equal values before raising PropertyChanged.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Xml.Serialization;
using Net.Tortevik.DorneDex.Job.Core.Scripting;
using Tortevik.NET.DorneDex.Job.Sql.Annotations;
using Net.Tortevik.BackupCore.XSerialization;

namespace Tortevik.NET.DorneDex.Job.Sql.Impl.Scripting
{
    public class CommandScript : ICommandScript
    {
        private ScriptType _scriptType;
        private volatile ICollection<string> _text;
        private readonly object _syncRoot;

        public CommandScript()
        {
            _syncRoot = new object();
        }

        [XmlAttribute("ScriptType")]
        public ScriptType ScriptType
        {
            get { return _scriptType; }
            set
            {
                if (_scriptType == value)
                    return;
                _scriptType = value;
                RaisePropertyChanged("ScriptType");
            }
        }


        [XmlArray("Text")]
        [XmlArrayItem("Line", typeof (string), IsNullable = true)]
        [XmlDataType(typeof (ObservableCollection<string>))]
        public ICollection<string> Text
        {
            get
            {
                // The inner check under the lock lets concurrent first reads share one list. After
                // Text is set to null, the next read creates a fresh empty list.
                if (_text == null)
                    lock (_syncRoot)
                        if (_text == null)
                            _text = new ObservableCollection<string>();
                return _text;
            }
            set
            {
                if (Equals(_text, value))
                    return;
                _text = value;
                RaisePropertyChanged("Text");
            }
        }


        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected void RaisePropertyChanged(string propertyName)
        {
            // Copying the delegate to a local first means a handler removed on another thread
            // after the null check cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
