/*
 * Describes a SQL database backup file and, at construction, sets IsLocalServerFile from the SQL
 * server type.
 */
using System.IO;
using Net.Tortevik.DorneDex.Job.Core;

namespace Tortevik.NET.DorneDex.Job.Sql.Impl
{
	public class SqlDatabaseBackupMediaInfo:DatabaseBackupMediaInfo
	{
		public SqlDatabaseBackupMediaInfo(IDbServerType serverType, string databaseName, FileInfo backupFileInfo)
			:base(serverType, databaseName, backupFileInfo)
		{
			InitializeInstance(this);
		}

		private static void InitializeInstance(SqlDatabaseBackupMediaInfo value)
		{
			DbSqlServerType sqlServerType = value.ServerType as DbSqlServerType;
			// True only for a Local SQL server type; any other type yields false.
			value.IsLocalServerFile = sqlServerType.ServerType == SqlServerType.Local;
		}

		public override bool IsLocalServerFile
		{
			get;
			set;
		}
	}
}
