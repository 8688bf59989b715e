/*
 * Describes one script a job runs: its command script, whether a failure stops the job, how long
 * it may run, its place among the job's scripts and the backup types it applies to. Unset
 * StopOnFailed and Timeout read as default values. The collection-valued properties are created
 * lazily on first read under a shared lock.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Xml.Serialization;
using Net.Tortevik.BackupCore.XSerialization;
using Net.Tortevik.DorneDex.Destination.Core;
using Net.Tortevik.DorneDex.Job.Annotations;
using Net.Tortevik.DorneDex.Job.Core.Scripting;

namespace Net.Tortevik.DorneDex.Job.Business.Common.JobScripting
{
  public class ScriptEntry : IScriptEntry, INotifyPropertyChanged
  {
    public ScriptEntry()
    {
      _syncRoot = new object();
    }

    #region Properties

    [XmlElement("CommandScript")]
    [XmlDataType(typeof(CommandScript))]
    public ICommandScript CommandScript
    {
      get
      {
        if (_commandScript == null)
        {
          lock (_syncRoot)
          {
            if (_commandScript == null)
              _commandScript = new CommandScript();
          }
        }
        return _commandScript;
      }

      set
      {
        if (!Equals(_commandScript, value))
        {
          _commandScript = value;
          RaisePropertyChanged("CommandScript");
        }
      }
    }

    [XmlAttribute("StopOnFailed")]
    public bool StopOnFailed
    {
      get
      {
        // A never-assigned value reads as true. Assigning true to a fresh entry still stores it
        // and raises PropertyChanged, because the field was null.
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

    public const bool DefaultStopOnFailed = true;

    [XmlAttribute("Timeout")]
    public TimeSpan Timeout
    {
      get
      {
        // Falls back to 15 minutes until a value is assigned. The setter stores the value without
        // raising PropertyChanged.
        return _timeout ?? DefaultTimeout;
      }
      set
      {
        if (!_timeout.HasValue || _timeout.Value != value)
        {
          _timeout = value;
        }
      }
    }

    public static readonly TimeSpan DefaultTimeout = new TimeSpan(0, 15, 0);

    /// <summary>
    /// The script as one text, as the desktop app edits it: the lines of CommandScript joined by
    /// new lines; setting it splits the text into those lines again.
    /// </summary>
    [XmlIgnore]
    public string Script
    {
      get
      {
        return string.Join(Environment.NewLine, CommandScript.Text);
      }
      set
      {
        // Splits on CRLF or LF and keeps empty pieces, so "a\r\nb\n" gives the lines "a", "b" and
        // "". A null value becomes one empty line. A new collection replaces the old one, so
        // anyone holding the earlier Text no longer sees changes.
        CommandScript.Text = new ObservableCollection<string>((value ?? string.Empty).Split(new[] { "\r\n", "\n" }, StringSplitOptions.None));
        RaisePropertyChanged("Script");
      }
    }

    /// <summary>
    /// Place of the script among the job's scripts on the same side (before or after).
    /// </summary>
    [XmlAttribute("Order")]
    public int Order { get; set; }

    /// <summary>
    /// Serialized as BackupTypes with BackupType items of type BackupObjectType, and created as an
    /// observable collection on first read.
    /// </summary>
    [XmlArray("BackupTypes")]
    [XmlDataType(typeof(ObservableCollection<IBackupObjectType>))]
    [XmlArrayItem("BackupType", typeof(BackupObjectType))]
    public Collection<IBackupObjectType> BackupTypes
    {
      get
      {
        if (_backupTypes == null)
        {
          lock (_syncRoot)
          {
            if (_backupTypes == null)
              _backupTypes = new ObservableCollection<IBackupObjectType>();
          }
        }
        return _backupTypes;
      }
      set
      {
        // Uses the same reference comparison as the other collections. Null is accepted and is
        // replaced by a new empty collection on the next read.
        if (!Equals(_backupTypes, value))
        {
          _backupTypes = value;
          RaisePropertyChanged("BackupTypes");
        }
      }
    }

    #endregion

    #region Fields

    private volatile ICommandScript _commandScript;
    private bool? _stopOnFailed;
    private TimeSpan? _timeout;
    private volatile Collection<IBackupObjectType> _backupTypes;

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
  }
}
