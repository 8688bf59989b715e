using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using DorneDex.Destination.Provider.Data;
using Net.Tortevik.BackupCore.XSerialization;
using Net.Tortevik.DorneDex.Job.Business.Common.Job;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Tortevik.SqlServerMeta;

namespace Tortevik.NET.DorneDex.Job.Sql.Impl
{
	/// <summary>
	/// Which databases of a SQL Server a job backs up (all non-system ones, less the excluded
	/// patterns, plus system ones picked by name; or the listed ones), its connection (native:
	/// DatabaseConnectionInfo; remote, Azure SQL, Amazon RDS: the RemoteDatabaseConnectionInfo kinds, by
	/// the stored credentials' server type), the backup options and conditions.
	/// </summary>
	public class DatabaseBackupInfo : DatabaseBackupInfoBase
	{
		protected override IDatabaseConnectionInfo DoLoadConnectionInfo(IJobInfo jobInfo)
		{
			return SimpleLoadConnection<IDatabaseConnectionInfo>(jobInfo, () => new DatabaseConnectionInfo(), raw =>
			{
				switch (raw.ServerType)
				{
					case ServerType.RemoteSqlServer:
						return XDataSerializer.LoadInstance<RemoteDatabaseConnectionInfo>(raw.SqlConnection, true);
					case ServerType.AzureSqlServer:
						return XDataSerializer.LoadInstance<AzureDatabaseConnectionInfo>(raw.SqlConnection, true);
					case ServerType.AmazonRdsSqlServer:
						return XDataSerializer.LoadInstance<AmazonRdsDatabaseConnectionInfo>(raw.SqlConnection, true);
					default:
						return XDataSerializer.LoadInstance<DatabaseConnectionInfo>(raw.SqlConnection, true);
				}
			});
		}

		[XmlElement("DatabaseBackupConditions"), XmlDataType(typeof(DatabaseBackupConditions))]
		public override IDatabaseBackupConditions DatabaseBackupConditions { get; set; }

		/// <summary>Every state; databases whose recovery model can't take the backup are still tried.</summary>
		protected override IDatabaseBackupConditions GetDefaultDatabaseConditions()
		{
			return new DatabaseBackupConditions { RecoveryModelNotSupportedBackupCommand = ObjectBackupCommand.Backup };
		}

		/// <summary>
		/// In all-non-system mode: the server's databases and the picked system ones, less those an
		/// exclude pattern (a regular expression, matched anywhere in the name) matches; otherwise
		/// the listed databases as they are.
		/// </summary>
		public override string[] GetDatabasesForBackup()
		{
			if (!AllNonSystemDatabases)
				return Databases.ToArray();

			var operations = ConnectionInfo.DatabaseOperations;
			var systemDbs = operations.GetSystemDatabases();
			var result = operations.GetDatabases().Where(x => !systemDbs.Contains(x)).Union(Databases.Where(s => systemDbs.Contains(s))).ToArray();
			var excludes = ExcludeDatabases.Where(x => !string.IsNullOrEmpty(x)).ToArray();
			return excludes.Length == 0 ? result : result.Where(x => !excludes.Any(x1 => Regex.IsMatch(x, x1))).ToArray();
		}

		protected override IDatabaseBackupOptions GetDefaultBackupOptions()
		{
			return new DatabaseBackupOptions();
		}
	}
}
