/*
 * Holds the conditions for a MySQL backup: one serializable database-state action, whose changes
 * are announced through PropertyChanged, and a CanBackup check. CanBackup ignores its connection,
 * backup type and database arguments, sets no exception and always answers Backup.
 */
using Net.Tortevik.BackupCore.XSerialization;
using Net.Tortevik.DorneDex.Job.Business.Common.Job;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Tortevik.NET.DorneDex.Job.MySql.impl
{
	public class MySqlDatabaseBackupConditions : IDatabaseBackupConditions, INotifyPropertyChanged
	{
		private MySqlDatabaseStateBackupAction _databaseStateBackupAction;

		[XmlElement("DatabaseStateBackupAction")]
		[XmlDataType(typeof(MySqlDatabaseStateBackupAction))]
		public MySqlDatabaseStateBackupAction DatabaseStateBackupAction
		{
			get
			{
				return _databaseStateBackupAction;
			}

			set
			{
				// This compares references, so assigning the same instance raises no event, while
				// a different instance with equal contents does.
				if (_databaseStateBackupAction != value)
				{
					_databaseStateBackupAction = value;

					RaisePropertyChanged("DatabaseStateBackupAction");
				}
			}
		}

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(String propertyName)
        {
            // When no handler is attached, nothing is raised.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public ObjectBackupAction CanBackup(IDatabaseConnectionInfo databaseConnection, IDbBackupType backupType, string database, 
            out Exception exception)
		{
			exception = null;
			return ObjectBackupAction.Backup;
		}
	}
}
