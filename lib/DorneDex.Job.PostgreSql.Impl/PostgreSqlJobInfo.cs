using System.Xml.Serialization;
using Net.Tortevik.BackupCore.XSerialization;
using Net.Tortevik.DorneDex.Job.Business.Base;
using Net.Tortevik.DorneDex.Job.Business.Interface;

namespace DorneDex.Job.PostgreSql.Impl
{
	/// <summary>
	/// A PostgreSQL job's settings. Its database backup info (PostgreSqlDatabaseBackupInfo) is
	/// created on first read and always points back at this job.
	/// </summary>
	public class PostgreSqlJobInfo : JobInfoBase
	{
		/// <summary>
		/// Volatile for the double-checked creation in the getter.
		/// </summary>
		private volatile IDatabaseBackupInfo _databaseBackupInfo;

		[XmlElement("DatabaseBackupInfo")]
		[XmlDataType(typeof(PostgreSqlDatabaseBackupInfo))]
		public override IDatabaseBackupInfo DatabaseBackupInfo
		{
			get
			{
				if (_databaseBackupInfo == null)
				{
					lock (SyncRoot)
					{
						if (_databaseBackupInfo == null)
						{
							var info = new PostgreSqlDatabaseBackupInfo();
							// Linked before it is published, so no reader sees the info without
							// its JobInfo.
							Link(info, this);
							_databaseBackupInfo = info;
						}
					}
				}

				return _databaseBackupInfo;
			}
			set
			{
				if (_databaseBackupInfo != value)
				{
					// The old info is unlinked so it no longer points at this job.
					if (_databaseBackupInfo != null)
					{
						Link(_databaseBackupInfo, null);
					}

					_databaseBackupInfo = value;
					if (_databaseBackupInfo != null)
					{
						Link(_databaseBackupInfo, this);
					}

					RaisePropertyChanged(nameof(DatabaseBackupInfo));
				}
			}
		}

		private static void Link(IDatabaseBackupInfo info, IJobInfo jobInfo)
		{
			// Only PostgreSqlDatabaseBackupInfo carries a JobInfo. Other kinds are left as they
			// are.
			if (info is PostgreSqlDatabaseBackupInfo postgreSqlInfo)
			{
				postgreSqlInfo.JobInfo = jobInfo;
			}
		}
	}
}
