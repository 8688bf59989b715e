/*
 * Settings for backing up plain folders: a nullable enabled flag, include and exclude masks, the
 * source folders and the backup types. Each collection is created lazily with double-checked
 * locking on a shared lock object, so its getter returns an instance rather than null.
 * GenerateName picks a display name for a new folder that differs from those already listed.
 * FolderSource builds an archive file name from its own name, the job's time suffix and the
 * archiver's extension. FolderConnectionInfo carries a path only.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Net.Tortevik.BackupCore.XSerialization;
using Net.Tortevik.DorneDex.Destination.Core;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Net.Tortevik.DorneDex.Job.Core.Ext;

namespace Net.Tortevik.DorneDex.Job.Business.Common.Folder
{
    public class FolderBackupInfo : IFolderBackupInfo
    {
        /// <summary>
        /// Nullable, so the setting can stay unset as well as true or false. The setter raises
        /// PropertyChanged on every assignment, even an unchanged one.
        /// </summary>
        private bool? _enabled;
        private volatile ICollection<string> _includeMasks;
        private volatile ICollection<string> _excludeMasks;
        private volatile ICollection<IFolderSource> _folders;
        /// <summary>
        /// Declared as Collection rather than ICollection. The getter can still supply an
        /// ObservableCollection, because ObservableCollection derives from Collection.
        /// </summary>
        private volatile Collection<IBackupObjectType> _backupTypes;
        private readonly object _syncRoot;

        public FolderBackupInfo()
        {
            _syncRoot = new object();
        }

        [System.Xml.Serialization.XmlAttribute("Enabled")]
        public bool? Enabled
        {
            get => _enabled;
            set
            {
                _enabled = value;
                RaisePropertyChanged(nameof(Enabled));
            }
        }

        [System.Xml.Serialization.XmlArray("IncludeMasks")]
        [XmlDataType(typeof(ObservableCollection<string>))]
        [System.Xml.Serialization.XmlArrayItem("Mask")]
        public ICollection<string> IncludeMasks
        {
            get
            {
                if (_includeMasks == null)
                {
                    lock (_syncRoot)
                    {
                        if (_includeMasks == null)
                        {
                            _includeMasks = new ObservableCollection<string>();
                        }
                    }
                }

                return _includeMasks;
            }

            set
            {
                // PropertyChanged is raised only when a different collection instance is assigned,
                // not when masks are added or removed.
                if (!ReferenceEquals(_includeMasks, value))
                {
                    _includeMasks = value;
                    RaisePropertyChanged(nameof(IncludeMasks));
                }
            }
        }

        [System.Xml.Serialization.XmlArray("ExcludeMasks")]
        [XmlDataType(typeof(ObservableCollection<string>))]
        [System.Xml.Serialization.XmlArrayItem("Mask")]
        public ICollection<string> ExcludeMasks
        {
            get
            {
                if (_excludeMasks == null)
                {
                    lock (_syncRoot)
                    {
                        if (_excludeMasks == null)
                        {
                            _excludeMasks = new ObservableCollection<string>();
                        }
                    }
                }

                return _excludeMasks;
            }

            set
            {
                if (!ReferenceEquals(_excludeMasks, value))
                {
                    _excludeMasks = value;
                    RaisePropertyChanged(nameof(ExcludeMasks));
                }
            }
        }

        [System.Xml.Serialization.XmlArray("Folders")]
        [XmlDataType(typeof(ObservableCollection<IFolderSource>))]
        [System.Xml.Serialization.XmlArrayItem("Folder", Type = typeof(FolderSource))]
        public ICollection<IFolderSource> Folders
        {
            get
            {
                if (_folders == null)
                {
                    lock (_syncRoot)
                    {
                        if (_folders == null)
                        {
                            _folders = new ObservableCollection<IFolderSource>();
                        }
                    }
                }

                return _folders;
            }

            set
            {
                if (!ReferenceEquals(_folders, value))
                {
                    _folders = value;
                    RaisePropertyChanged(nameof(Folders));
                }
            }
        }

        /// <summary>
        /// A null or empty path comes back unchanged. Otherwise the name starts from the last path
        /// segment and gets a count suffix, then repeats until no folder already uses it. For
        /// example, with two listed folders ending in Logs, a new ...\Logs gives Logs_2. If one
        /// folder is already named Logs_2, the result becomes Logs_2_1.
        /// </summary>
        public string GenerateName(string path)
        {
            if (string.IsNullOrEmpty(path))
                return path;
            var names = Folders;

            var folderName = GetFolderName(path);
            // Only folders with a non-empty Path count. Comparison is exact and case-sensitive, so
            // logs and Logs are different names.
            var fn = names.Count(x => !string.IsNullOrEmpty(x.Path) && folderName == GetFolderName(x.Path));
            var result = fn == 0 ? folderName : string.Format("{0}_{1}", folderName, fn);

            // Each pass adds a further suffix to the current result, so the name grows rather than
            // a counter going up.
            while (names.Any(x => x.Name == result))
            {
                fn = names.Count(x => x.Name == result);

                result = string.Format("{0}_{1}", result, fn);
            }

            return result;
        }

        private static string GetFolderName(string path)
        {
            // Splits only on backslashes, dropping empty pieces, so a trailing backslash is
            // ignored: a\b\Logs\ gives Logs. A path made only of backslashes gives null.
            return (path ?? string.Empty).Split(new[] { @"\" }, StringSplitOptions.RemoveEmptyEntries).LastOrDefault();
        }

        [System.Xml.Serialization.XmlArray("BackupTypes")]
        [XmlDataType(typeof(ObservableCollection<IBackupObjectType>))]
        [System.Xml.Serialization.XmlArrayItem("BackupType", Type = typeof(BackupObjectType))]
        public Collection<IBackupObjectType> BackupTypes
        {
            get
            {
                if (_backupTypes == null)
                {
                    lock (_syncRoot)
                    {
                        if (_backupTypes == null)
                        {
                            _backupTypes = new ObservableCollection<IBackupObjectType>();
                        }
                    }
                }

                return _backupTypes;
            }
            set
            {
                if (!ReferenceEquals(_backupTypes, value))
                {
                    _backupTypes = value;
                    RaisePropertyChanged(nameof(BackupTypes));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public class FolderSource : IFolderSource
    {
        private string _path;
        private string _name;

        [System.Xml.Serialization.XmlAttribute("Path")]
        public string Path
        {
            get => _path;
            set
            {
                if (_path != value)
                {
                    _path = value;
                    RaisePropertyChanged(nameof(Path));
                }
            }
        }

        [System.Xml.Serialization.XmlAttribute("Name")]
        public string Name
        {
            get => _name;
            set
            {
                if (_name != value)
                {
                    _name = value;
                    RaisePropertyChanged(nameof(Name));
                }
            }
        }

        /// <summary>
        /// Joins Name, the job's suffix for backupTime and the archiver's extension for the job's
        /// compression settings, in that order, with no separators added. A null Name contributes
        /// nothing.
        /// </summary>
        public string GenerateArchiveFileName(IJob job, DateTime backupTime)
        {
            var archiveFileExtension = job.CreateArchiverHandler().GetArchiveFileExtension(job.JobInfo.CompressionInfo);
            var formatedSuffix = job.JobInfo.GetFileSuffix(backupTime);
            return $"{Name}{formatedSuffix}{archiveFileExtension}";
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// The parameterless constructor lets the type be created empty and filled from the Path
    /// attribute. The path constructor chains to it and then sets Path.
    /// </summary>
    public class FolderConnectionInfo : IFolderConnectionInfo
    {
        public FolderConnectionInfo()
        {
        }

        public FolderConnectionInfo(string path) : this()
        {
            Path = path;
        }

        [System.Xml.Serialization.XmlAttribute("Path")]
        public string Path { get; set; }
    }
}
