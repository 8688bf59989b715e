using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Net.Tortevik.BackupCore.XSerialization;
using Net.Tortevik.DorneDex.Job.Business.Common.Job;
using Net.Tortevik.DorneDex.Job.Business.Interface;

namespace DorneDex.Job.PostgreSql.Impl
{
	/// <summary>
	/// A PostgreSQL job's backup conditions (kept in its settings): every database is backed
	/// up whatever its state.
	/// </summary>
	public class PostgreSqlDatabaseBackupConditions : IDatabaseBackupConditions, INotifyPropertyChanged
	{
		private PostgreSqlDatabaseStateBackupAction _databaseStateBackupAction;

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// XmlDataType names the class the settings serializer creates for this element.
		/// </summary>
		[XmlElement("DatabaseStateBackupAction")]
		[XmlDataType(typeof(PostgreSqlDatabaseStateBackupAction))]
		public PostgreSqlDatabaseStateBackupAction DatabaseStateBackupAction
		{
			get => _databaseStateBackupAction;
			set
			{
				if (_databaseStateBackupAction != value)
				{
					_databaseStateBackupAction = value;
					PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DatabaseStateBackupAction)));
				}
			}
		}

		/// <summary>
		/// Always answers Backup. The stored DatabaseStateBackupAction is not consulted here.
		/// </summary>
		public ObjectBackupAction CanBackup(IDatabaseConnectionInfo databaseConnection, IDbBackupType backupType, string database, out Exception exception)
		{
			exception = null;
			return ObjectBackupAction.Backup;
		}
	}
}
