/*
 * Groups the scripts a job runs before and after its work. Each side is a lazily created list of
 * script entries, serialized under ScriptsBefore or ScriptsAfter. HasScripts reports whether
 * either list holds an entry with a non-empty command script, and Enabled is an optional switch
 * kept with the scripts. A list raises PropertyChanged only when it is replaced by a different
 * instance.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using Net.Tortevik.BackupCore.XSerialization;
using Net.Tortevik.DorneDex.Job.Annotations;
using Net.Tortevik.DorneDex.Job.Core.Scripting;

namespace Net.Tortevik.DorneDex.Job.Business.Common.JobScripting
{
  public class JobScripts : IJobScripts, INotifyPropertyChanged
  {
    public JobScripts()
    {
      _syncRoot = new object();
    }

    #region Properties

    [XmlArray("ScriptsBefore")]
    [XmlDataType(typeof(ObservableCollection<IScriptEntry>))]
    [XmlArrayItem("ScriptEntry", typeof(ScriptEntry))]
    public ICollection<IScriptEntry> ScriptsBefore
    {
      get
      {
        if (_scriptsBefore == null)
        {
          lock (_syncRoot)
          {
            if (_scriptsBefore == null)
              _scriptsBefore = new ObservableCollection<IScriptEntry>();
          }
        }
        return _scriptsBefore;
      }

      set
      {
        if (!Equals(_scriptsBefore, value))
        {
          _scriptsBefore = value;
          RaisePropertyChanged("ScriptsBefore");
        }
      }
    }

    [XmlArray("ScriptsAfter")]
    [XmlDataType(typeof(ObservableCollection<IScriptEntry>))]
    [XmlArrayItem("ScriptEntry", typeof(ScriptEntry))]
    public ICollection<IScriptEntry> ScriptsAfter
    {
      get
      {
        if (_scriptsAfter == null)
        {
          lock (_syncRoot)
          {
            if (_scriptsAfter == null)
              _scriptsAfter = new ObservableCollection<IScriptEntry>();
          }
        }
        return _scriptsAfter;
      }

      set
      {
        if (!Equals(_scriptsAfter, value))
        {
          _scriptsAfter = value;
          RaisePropertyChanged("ScriptsAfter");
        }
      }
    }

    public bool HasScripts
    {
      get
      {
        // Reading the lists creates them if needed, so on a fresh object this allocates two empty
        // lists and returns false. ScriptsAfter is scanned only when no entry in ScriptsBefore
        // qualifies. For example, one empty entry before and one entry with text after gives true.
        // An entry whose CommandScript is unset gets a new CommandScript from its getter.
        var result = ScriptsBefore.Where(p => !p.CommandScript.IsEmpty()).Any();
        return result? result : ScriptsAfter.Where(p => !p.CommandScript.IsEmpty()).Any();
      }
    }

    #endregion

    #region Fields

    private volatile ICollection<IScriptEntry> _scriptsBefore;
    private volatile ICollection<IScriptEntry> _scriptsAfter;

    private readonly object _syncRoot;

    #endregion

    #region INotifyPropertyChanged Members

    public event PropertyChangedEventHandler PropertyChanged;

    [NotifyPropertyChangedInvocator]
    protected void RaisePropertyChanged(string propertyName)
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    #endregion

    #region Enabled

    private bool? _Enabled;

    [XmlAttribute("Enabled")]
    public bool? Enabled
    {
      get
      {
        return _Enabled;
      }
      // Raises PropertyChanged on every assignment, even when the value is unchanged. Null stays
      // distinct from false.
      set 
      {
        _Enabled = value;
        RaisePropertyChanged("Enabled");
      }
    }

    #endregion
  }
}
