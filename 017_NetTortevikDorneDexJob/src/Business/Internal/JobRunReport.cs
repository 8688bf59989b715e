/*
 * Collects the results of one job run: counts of error and warning log records, total and archive
 * sizes from Progress, and lists of backup objects, per-destination meta files, uploaded meta
 * files and per-object results. The counters and the creation of each list share one lock object.
 * Each list is created on first access through double-checked locking on a volatile field.
 * Progress raises OnProgress each time it adds to the sizes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Net.Tortevik.DorneDex.Job.Business.Common;
using Net.Tortevik.DorneDex.Job.Business.Common.Job;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Net.Tortevik.DorneDex.Job.Core.Destination;
using Net.Tortevik.DorneDex.Log.Core;
using Net.Tortevik.DorneDex.Log.Trace;
using NLog;
using Logger = NLog.Logger;
using Severity = Net.Tortevik.DorneDex.Log.Core.Severity;

namespace Net.Tortevik.DorneDex.Job.Business.Internal
{
	internal class JobRunReport : IJobRunReport
	{
		/// <summary>
		/// Backup types already passed to Progress; this list keeps later progress from types that
		/// cover all databases from being counted again.
		/// </summary>
		readonly List<IDbBackupType> _reportedBackupTypes;
		volatile List<BackupObjectRec> _backupObjectsList;
		volatile Dictionary<int, List<DestinationMetaFileInfo>> _destinationsMetaFiles;
		volatile List<(int destinationId, string fileName)> _uploadedDestinationMetaFiles;
		volatile List<IBackupObjectResultRecord> _backupObjectResultsList;
		readonly object _syncRoot;

		public JobRunReport()
		{
			_syncRoot = new object();
			_reportedBackupTypes = new List<IDbBackupType>();
			BackupResult = new JobBackupResult();
		}

		/// <summary>
		/// Only Error and Warning records change a counter; records of any other severity are
		/// ignored. The parameter text is built only when debug logging is on.
		/// </summary>
		public void AddLogRecord(ILogRecord record)
		{
			if (record.Severity == Severity.Error)
			{
				lock (_syncRoot)
				{
					if (Log.IsDebugEnabled)
					{
						var paramString = record.Parameters != null
							? string.Join(", ", record.Parameters.Select(x => x.Name + ": " + x.Value))
							: null;
						Log.Debug("{0}. Inc error count. ActionType: \"{1}\". Parameters: \"{2}\".",
							nameof(AddLogRecord), record.ActionType, paramString);
					}

					ErrorCount++;
					Log.Debug("{0}. ErrorCount: \"{1}\".", nameof(AddLogRecord), ErrorCount);
				}
			}
			else if (record.Severity == Severity.Warning)
			{
				lock (_syncRoot)
				{
					if (Log.IsDebugEnabled)
					{
						var paramString = record.Parameters != null
							? string.Join(", ", record.Parameters.Select(x => x.Name + ": " + x.Value))
							: null;
						Log.Debug("{0}. Inc warning count. ActionType: \"{1}\". Parameters: \"{2}\".",
							nameof(AddLogRecord), record.ActionType, paramString);
					}

					WarningCount++;
					Log.Debug("{0}. WarningCount: \"{1}\".", nameof(AddLogRecord), WarningCount);
				}
			}
		}

		public int ErrorCount { get; private set; }

		public int WarningCount { get; private set; }

		public BackupStatus? Status { get; set; }

		public void Progress(IDbBackupType backupType, long sizeDelta, long archiveSizeDelta)
		{
			// Deltas are added unless an earlier reported type of the same kind covers all
			// databases. The current type is recorded only after this check, so its first call is
			// counted. For example, a first call of 100 bytes is added, and a second call of the
			// same all-databases kind adds nothing.
			if (!_reportedBackupTypes.Where(x => x.BackupType == backupType.BackupType).Where(x => x.IsForAllDatabases)
				.Any())
			{
				Size += sizeDelta;
				ArchiveSize += archiveSizeDelta;
				OnProgress?.Invoke(this, EventArgs.Empty);
			}

			// Contains relies on the equality defined by the backup type objects.
			if (!_reportedBackupTypes.Contains(backupType))
			{
				_reportedBackupTypes.Add(backupType);
			}
		}

		public event EventHandler<EventArgs> OnProgress;

		public long Size { get; private set; }

		public long ArchiveSize { get; private set; }

		public IJobBackupResult BackupResult { get; }

		public void AddBackupObjectRec(BackupObjectRec record)
		{
			BackupObjectsList.Add(record);
		}

		/// <summary>
		/// AsReadOnly wraps the live list, so records added later still show through this view.
		/// </summary>
		public ReadOnlyCollection<BackupObjectRec> BackupObjects => BackupObjectsList.AsReadOnly();

		/// <summary>
		/// The field is checked again inside the lock, so two threads arriving together still
		/// create only one list; volatile makes the new list visible to other threads.
		/// </summary>
		protected List<BackupObjectRec> BackupObjectsList
		{
			get
			{
				if (_backupObjectsList == null)
				{
					lock (_syncRoot)
					{
						if (_backupObjectsList == null)
						{
							_backupObjectsList = new List<BackupObjectRec>();
						}
					}
				}

				return _backupObjectsList;
			}
		}

		/// <summary>
		/// Keyed by destination id. Callers receive the mutable dictionary itself and fill it
		/// directly.
		/// </summary>
		public Dictionary<int, List<DestinationMetaFileInfo>> DestinationsMetaFiles
		{
			get
			{
				if (_destinationsMetaFiles == null)
				{
					lock (_syncRoot)
					{
						if (_destinationsMetaFiles == null)
						{
							_destinationsMetaFiles = new Dictionary<int, List<DestinationMetaFileInfo>>();
						}
					}
				}

				return _destinationsMetaFiles;
			}
		}

		/// <summary>
		/// Entries pair a destination id with the name of a meta file uploaded there.
		/// </summary>
		public List<(int destinationId, string fileName)> UploadedDestinationMetaFiles
		{
			get
			{
				if (_uploadedDestinationMetaFiles == null)
				{
					lock (_syncRoot)
					{
						if (_uploadedDestinationMetaFiles == null)
						{
							_uploadedDestinationMetaFiles = new List<(int destinationId, string fileName)>();
						}
					}
				}

				return _uploadedDestinationMetaFiles;
			}
		}

		public void AddBackupObjectResultRec(IBackupObjectResultRecord record)
		{
			BackupObjectResultsList.Add(record);
		}

		public ReadOnlyCollection<IBackupObjectResultRecord> BackupObjectResults => BackupObjectResultsList.AsReadOnly();

		/// <summary>
		/// Created lazily in the same way as BackupObjectsList.
		/// </summary>
		protected List<IBackupObjectResultRecord> BackupObjectResultsList
		{
			get
			{
				if (_backupObjectResultsList == null)
				{
					lock (_syncRoot)
					{
						if (_backupObjectResultsList == null)
						{
							_backupObjectResultsList = new List<IBackupObjectResultRecord>();
						}
					}
				}

				return _backupObjectResultsList;
			}
		}

		private static NLog.Logger Log => LogManager.GetCurrentClassLogger();
	}
}
