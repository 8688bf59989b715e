using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using Net.Tortevik.BackupCore.XSerialization;
using Net.Tortevik.DorneDex.Job.Business.Common.Job;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using NLog;

namespace Tortevik.NET.DorneDex.Job.Sql.Impl
{
	/// <summary>
	/// When a SQL job backs up a database: by the database's state (sys.databases.state) and by
	/// whether its recovery model allows the backup type (no log backups under the simple model).
	/// </summary>
	public class DatabaseBackupConditions : IDatabaseBackupConditions
	{
		private const string StateQuery = "SELECT CAST([state] AS INT), CAST([recovery_model] AS INT) FROM [sys].[databases] WHERE [name] = @name";

		private DatabaseStateBackupAction _databaseStateBackupAction;
		private ObjectBackupCommand _recoveryModelNotSupportedBackupCommand;

		public event PropertyChangedEventHandler PropertyChanged;

		private static Logger Log => LogManager.GetCurrentClassLogger();

		/// <summary>The states backed up; none set: an empty list whose command (Backup) backs up every state.</summary>
		[XmlElement("DatabaseStateBackupAction")]
		[XmlDataType(typeof(DatabaseStateBackupAction))]
		public DatabaseStateBackupAction DatabaseStateBackupAction
		{
			get => _databaseStateBackupAction ?? (_databaseStateBackupAction = new DatabaseStateBackupAction());
			set
			{
				if (_databaseStateBackupAction == value) return;
				_databaseStateBackupAction = value;
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DatabaseStateBackupAction)));
			}
		}

		[XmlAttribute("RecoveryModelNotSupportedBackupCommand")]
		public ObjectBackupCommand RecoveryModelNotSupportedBackupCommand
		{
			get => _recoveryModelNotSupportedBackupCommand;
			set
			{
				if (_recoveryModelNotSupportedBackupCommand == value) return;
				_recoveryModelNotSupportedBackupCommand = value;
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(RecoveryModelNotSupportedBackupCommand)));
			}
		}

		public ObjectBackupAction CanBackup(IDatabaseConnectionInfo databaseConnection, IDbBackupType backupType, string database, out Exception exception)
		{
			exception = null;
			if (!(databaseConnection?.DatabaseOperations is BaseMsSqlDatabaseOperations operations))
				return ObjectBackupAction.Backup;

			var rows = operations.ExecuteQuery<int, int>(StateQuery, new Dictionary<string, object> { { "@name", database } }).ToArray();
			if (rows.Length == 0)
			{
				exception = new InvalidOperationException($"The database \"{database}\" does not exist.");
				return ObjectBackupAction.SkipError;
			}

			var action = Decide((DatabaseState)rows[0].Item1, (DbRecoveryModel)rows[0].Item2, backupType as DbSqlBackupType);
			Log.Debug("{0}. Database: \"{1}\"; State: \"{2}\"; RecoveryModel: \"{3}\"; Action: \"{4}\".", nameof(CanBackup), database, rows[0].Item1, rows[0].Item2, action);
			if (action != ObjectBackupAction.Backup)
				exception = new InvalidOperationException($"The database \"{database}\" is skipped: state {(DatabaseState)rows[0].Item1}, recovery model {(DbRecoveryModel)rows[0].Item2}, backup {backupType}.");
			return action;
		}

		/// <summary>
		/// Backup, unless the state is not one of those backed up or the recovery model does not
		/// allow the backup type: then the command set for that case (skip with a warning, or back
		/// up anyway and let the server answer).
		/// </summary>
		public ObjectBackupAction Decide(DatabaseState state, DbRecoveryModel recoveryModel, DbSqlBackupType backupType)
		{
			var states = DatabaseStateBackupAction;
			if (states != null && !states.DatabaseStates.Contains(state) && states.BackupCommand == ObjectBackupCommand.SkipWarning)
				return ObjectBackupAction.SkipWarning;

			if (backupType != null && !BackupTypeAttribute.CanBackup(recoveryModel, backupType) && RecoveryModelNotSupportedBackupCommand == ObjectBackupCommand.SkipWarning)
				return ObjectBackupAction.SkipWarning;

			return ObjectBackupAction.Backup;
		}
	}
}
