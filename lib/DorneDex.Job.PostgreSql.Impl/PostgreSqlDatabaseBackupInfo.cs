using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using Net.Tortevik.BackupCore.XSerialization;
using Net.Tortevik.DorneDex.Job.Business.Common.Job;
using Net.Tortevik.DorneDex.Job.Business.Interface;

namespace DorneDex.Job.PostgreSql.Impl
{
	/// <summary>
	/// Which databases of a PostgreSQL server a job backs up (all non-system ones, less the
	/// excluded patterns, plus system ones picked by name; or the listed ones), its connection
	/// (PostgreSqlConnectionInfo) and its pg_dump options.
	/// </summary>
	public class PostgreSqlDatabaseBackupInfo : DatabaseBackupInfoBase
	{
		protected override IDatabaseConnectionInfo DoLoadConnectionInfo(IJobInfo jobInfo)
		{
			return SimpleLoadConnection(jobInfo, () => new PostgreSqlConnectionInfo());
		}

		[XmlElement("DatabaseBackupConditions"), XmlDataType(typeof(PostgreSqlDatabaseBackupConditions))]
		public override IDatabaseBackupConditions DatabaseBackupConditions { get; set; }

		protected override IDatabaseBackupConditions GetDefaultDatabaseConditions()
		{
			return new PostgreSqlDatabaseBackupConditions();
		}

		/// <summary>
		/// In all-non-system mode: the server's databases and the picked system ones, less those
		/// an exclude pattern (a regular expression, matched anywhere in the name) matches;
		/// otherwise the listed databases as they are.
		/// </summary>
		public override string[] GetDatabasesForBackup()
		{
			if (!AllNonSystemDatabases)
			{
				return Databases.ToArray();
			}

			var operations = ConnectionInfo.DatabaseOperations;
			var systemDbs = operations.GetSystemDatabases();
			var result = operations.GetDatabases().Union(Databases.Where(s => systemDbs.Contains(s))).ToArray();
			if (ExcludeDatabases.Any())
			{
				result = result.Where(x => !ExcludeDatabases.Any(x1 => Regex.IsMatch(x, x1))).ToArray();
			}

			return result;
		}

		protected override IDatabaseBackupOptions GetDefaultBackupOptions()
		{
			return new PostgreSqlBackupOptions();
		}
	}
}
