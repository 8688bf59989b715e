/*
 * Holds the backup settings for a phpMyAdmin job: connection info, default conditions and options,
 * and the databases to back up. The XmlDataType attributes name the concrete phpMyAdmin classes
 * behind the interface-typed properties for serialization.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using Net.Tortevik.BackupCore.XSerialization;
using Net.Tortevik.DorneDex.Job.Business.Common.Job;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Net.Tortevik.DorneDex.Log.ClientContent;
using Tortevik.NET.DorneDex.Job.PhpMySql.Impl;
using BaseType = Net.Tortevik.DorneDex.Job.Business.Common.Job.DatabaseBackupInfoBase;

namespace Tortevik.NET.DorneDex.Job.PhpMySql.Impl.Connection
{
	public class PhpMyAdminDatabaseBackupInfo : BaseType
	{
		protected override IDatabaseConnectionInfo DoLoadConnectionInfo(IJobInfo jobInfo)
		{
			return SimpleLoadConnection(jobInfo, () => new PhpMyAdminConnectionInfo(), (Func<SqlConnectionRaw, PhpMyAdminConnectionInfo>)null);
		}

		private volatile IDatabaseBackupOptions _backupOptions;

		#region Fields and Properties

		private readonly object _syncRoot = new object();

		[XmlElement("DatabaseBackupConditions")]
		[XmlDataType(typeof(PhpMyAdminDatabaseBackupConditions))]
		public override IDatabaseBackupConditions DatabaseBackupConditions
		{
			get;
			set;
		}

		protected override IDatabaseBackupConditions GetDefaultDatabaseConditions()
		{
			return new PhpMyAdminDatabaseBackupConditions();
		}

		public override String[] GetDatabasesForBackup()
		{
			String[] result;
			// The server's database list is united with those configured names that are system
			// databases, so a system database is included only when listed explicitly; Union drops
			// duplicates.
			if (this.AllNonSystemDatabases)
			{
				var connectionInfo = ConnectionInfo;
				var systemDb = connectionInfo.DatabaseOperations.GetSystemDatabases();
				result = connectionInfo.DatabaseOperations.GetDatabases().Union(Databases.Where(s => systemDb.Contains(s)))
					.ToArray();
				if (ExcludeDatabases.Any())
				{
					// Exclusions are regular expressions that may match anywhere in a name: the
					// pattern "test" also drops "my_test_db".
					result = result.Where(x => !ExcludeDatabases.Any(x1 => Regex.IsMatch(x, x1))).ToArray();
				}
			}
			else
			{
				result = Databases.ToArray();
			}

			return result;
		}

		/// <summary>
		/// Gets/sets backup options.
		/// </summary>
		[XmlElement("BackupOptions")]
		[XmlDataType(typeof(PhpMyAdminBackupOptions))]
		public override IDatabaseBackupOptions BackupOptions
		{
			get
			{
				// Load default options if configured options do not exist.
				if (_backupOptions == null)
				{
					lock (_syncRoot)
					{
						if (_backupOptions == null)
						{
							_backupOptions = GetDefaultBackupOptions();
						}
					}
				}

				return _backupOptions;
			}

			set
			{
				// Only assigning a different object raises the notification; changes made inside
				// the same options object raise nothing.
				if (!ReferenceEquals(_backupOptions, value))
				{
					_backupOptions = value;
					RaisePropertyChanged("BackupOptions");
				}
			}
		}

		protected override IDatabaseBackupOptions GetDefaultBackupOptions()
		{
			return new PhpMyAdminBackupOptions();
		}

		#endregion
	}
}
