/*
 * Holds two lists of script entries, ScriptsBefore and ScriptsAfter, plus a nullable Enabled flag,
 * all serializable to XML and raising PropertyChanged on change. Both lists are created lazily
 * under a shared lock. HasScripts searches both lists to tell whether any entry carries script
 * text.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using Net.Tortevik.DorneDex.Job.Core.Scripting;
using Tortevik.NET.DorneDex.Job.Sql.Annotations;
using Net.Tortevik.BackupCore.XSerialization;

namespace Tortevik.NET.DorneDex.Job.Sql.Impl.Scripting
{
    public class JobScripts : IJobScripts
    {
        private volatile ICollection<IScriptEntry> _scriptsBefore;
        private volatile ICollection<IScriptEntry> _scriptsAfter;
        private bool? _Enabled;
        private readonly object _syncRoot;


        public JobScripts()
        {
            _syncRoot = new object();
        }

        [XmlArray("ScriptsBefore")]
        [XmlArrayItem("ScriptEntry", typeof (ScriptEntry))]
        [XmlDataType(typeof (ObservableCollection<IScriptEntry>))]
        public ICollection<IScriptEntry> ScriptsBefore
        {
            get
            {
                // Double-checked creation under the lock, so racing first reads share one list.
                // After the property is set to null, the next read builds a new empty list.
                if (_scriptsBefore == null)
                    lock (_syncRoot)
                        if (_scriptsBefore == null)
                            _scriptsBefore = new ObservableCollection<IScriptEntry>();

                return _scriptsBefore;
            }
            set
            {
                if (Equals(_scriptsBefore, value))
                    return;
                _scriptsBefore = value;
                RaisePropertyChanged("ScriptsBefore");
            }
        }

        [XmlArray("ScriptsAfter")]
        [XmlArrayItem("ScriptEntry", typeof (ScriptEntry))]
        [XmlDataType(typeof (ObservableCollection<IScriptEntry>))]
        public ICollection<IScriptEntry> ScriptsAfter
        {
            get
            {
                if (_scriptsAfter == null)
                    lock (_syncRoot)
                        if (_scriptsAfter == null)
                            _scriptsAfter = new ObservableCollection<IScriptEntry>();

                return _scriptsAfter;
            }
            set
            {
                if (Equals(_scriptsAfter, value))
                    return;
                _scriptsAfter = value;
                RaisePropertyChanged("ScriptsAfter");
            }
        }

        public bool HasScripts
        {
            get
            {
                // Returns true as soon as any entry in ScriptsBefore has at least one line, and
                // searches ScriptsAfter only if none does. A null or empty line still counts: a
                // before-entry with zero lines and an after-entry with one empty line give true.
                // Reading the lists, and each ScriptEntry's CommandScript and Text, goes through
                // lazy getters, so this check can create empty objects.
                bool ret = ScriptsBefore.Any(x => x.CommandScript.Text.Count > 0);
                if (!ret)
                    ret = ScriptsAfter.Any(x => x.CommandScript.Text.Count > 0);
                return ret;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        [XmlAttribute("Enabled")]
        public bool? Enabled
        {
            get { return _Enabled; }
            set
            {
                _Enabled = value;
                RaisePropertyChanged("Enabled");
            }
        }
    }
}
