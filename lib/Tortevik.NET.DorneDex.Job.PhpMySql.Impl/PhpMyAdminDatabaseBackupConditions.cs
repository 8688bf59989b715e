using System;
using System.ComponentModel;
using Net.Tortevik.DorneDex.Job.Business.Common.Job;
using Net.Tortevik.DorneDex.Job.Business.Interface;

namespace Tortevik.NET.DorneDex.Job.PhpMySql.Impl
{
	/// <summary>
	/// A phpMyAdmin job's backup conditions (kept in its settings): the panel shows no database
	/// state, so every listed database is backed up.
	/// </summary>
	public class PhpMyAdminDatabaseBackupConditions : IDatabaseBackupConditions, INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged
		{
			add { }
			remove { }
		}

		public ObjectBackupAction CanBackup(IDatabaseConnectionInfo databaseConnection, IDbBackupType backupType, string database, out Exception exception)
		{
			exception = null;
			return ObjectBackupAction.Backup;
		}
	}
}
