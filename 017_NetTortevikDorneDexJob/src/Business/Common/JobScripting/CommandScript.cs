/*
 * Holds one script for a job step: its ScriptType and its text as a list of lines, serialized to
 * XML as a Text element with Line items. Both properties raise PropertyChanged only when the
 * assigned value differs from the current one.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Xml.Serialization;
using Net.Tortevik.BackupCore.XSerialization;
using Net.Tortevik.DorneDex.Job.Annotations;
using Net.Tortevik.DorneDex.Job.Core.Scripting;

namespace Net.Tortevik.DorneDex.Job.Business.Common.JobScripting
{
  public class CommandScript : ICommandScript, INotifyPropertyChanged
  {
    public CommandScript()
    {
      _syncRoot = new object();
    }

    #region Props

    [XmlAttribute("ScriptType")]
    public ScriptType ScriptType
    {
      get
      {
        return _scriptType;
      }
      set
      {
        if (_scriptType != value)
        {
          _scriptType = value;
          RaisePropertyChanged("ScriptType");
        }
      }
    }

    [XmlArray("Text")]
    [XmlDataType(typeof(ObservableCollection<string>))]
    [XmlArrayItem("Line",typeof(string), IsNullable=true)]
    public ICollection<string> Text
    {
      // The list is created lazily under _syncRoot with a second null check inside the lock. This
      // lets concurrent first reads share one collection, and the volatile field makes the
      // assigned reference visible to other readers.
      get
      {
        if (_text == null)
        {
          lock(_syncRoot)
          {
            if (_text == null)
              _text = new ObservableCollection<string>();
          }
        }
        return _text;
      }
      set
      {
        // For collections that do not override Equals, this compares references. Assigning null is
        // allowed, and the next read then creates a fresh empty list.
        if (!Equals(_text, value))
        {
          _text = value;
          RaisePropertyChanged("Text");
        }
      }
    }

    #endregion

    #region Fields

    private ScriptType _scriptType;
    private volatile ICollection<string> _text;

    private readonly object _syncRoot;
    #endregion

    #region INotifyPropertyChanged Members

    public event PropertyChangedEventHandler PropertyChanged;

    #endregion

    #region Implementation of INotifyPropertyChanged

    [NotifyPropertyChangedInvocator]
    protected void RaisePropertyChanged(string propertyName)
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    #endregion
  }
}
