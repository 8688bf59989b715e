/*
 * Keeps a job's database backup info and points each info back at its owning job. The first read
 * creates a MySqlDatabaseBackupInfo, using a volatile field and double-checked locking on SyncRoot
 * so that concurrent readers share one instance. Setting a new info unlinks the previous one,
 * links the new one and raises PropertyChanged.
 */
using System.Xml.Serialization;

using Net.Tortevik.BackupCore.XSerialization;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Net.Tortevik.DorneDex.Job.Business.Base;
using Net.Tortevik.DorneDex.Job.Business.Common.Job;
using Tortevik.NET.DorneDex.Job.MySql.impl.Connection;

namespace Tortevik.NET.DorneDex.Job.MySql.impl
{
	public class MySqlJobInfo : JobInfoBase
	{
		private volatile IDatabaseBackupInfo _databaseConnectionInfo = null;

		[XmlElement("DatabaseBackupInfo")]
		[XmlDataType(typeof(MySqlDatabaseBackupInfo))]
		public override IDatabaseBackupInfo DatabaseBackupInfo
		{
			get
			{
				if (_databaseConnectionInfo == null)
				{
					lock (this.SyncRoot)
					{
						if (_databaseConnectionInfo == null)
						{
							var info = new MySqlDatabaseBackupInfo();
							// The link is set before the field is published, so no reader sees an
							// info without its job.
							SetDatabaseBackupInfo(info);

							_databaseConnectionInfo = info;
						}
					}
				}

				return _databaseConnectionInfo;
			}

			set
			{
				// Setting null unlinks the old info and leaves the field empty, so the next read
				// creates a fresh default info.
				if (_databaseConnectionInfo != value)
				{
					if (_databaseConnectionInfo != null)
					{
						DropDatabaseBackupInfo(_databaseConnectionInfo);
					}

					_databaseConnectionInfo = value;

					if (_databaseConnectionInfo != null)
					{
						SetDatabaseBackupInfo(_databaseConnectionInfo);
					}

					RaisePropertyChanged("DatabaseBackupInfo");
				}
			}
		}

		private void SetDatabaseBackupInfo(IDatabaseBackupInfo info)
		{
			// Only infos derived from DatabaseBackupInfoBase receive the back-reference. Other
			// types are stored without one.
			var info2 = info as DatabaseBackupInfoBase;
			if (info2 != null)
			{
				info2.JobInfo = this;
			}
		}

		private void DropDatabaseBackupInfo(IDatabaseBackupInfo info)
		{
			// Only a MySqlDatabaseBackupInfo has its job link cleared here.
			var mysqlinfo = info as MySqlDatabaseBackupInfo;
			if (mysqlinfo != null)
			{
				mysqlinfo.JobInfo = null;
			}
		}
	}
}
