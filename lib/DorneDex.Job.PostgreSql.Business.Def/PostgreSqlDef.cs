using System;
using System.IO;
using DorneDex.Job.PostgreSql.Impl;

namespace DorneDex.Job.PostgreSql.Business.Def
{
	/// <summary>
	/// The PostgreSQL client tools a job runs, and where they are found: in the connection's
	/// PathToBinFolder when it is set, else by name on the PATH (Windows' installer puts the bin
	/// folder there; on Linux /usr/bin/pg_dump and the others pick the installed version).
	/// </summary>
	public static class PostgreSqlDef
	{
		public const int DefaultPort = 5432;
		public const string DefaultDatabaseName = "postgres";
		public const string PasswordEnvVarName = "PGPASSWORD";
		public const string SslModeEnvVarName = "PGSSLMODE";

		private static readonly string ExeSuffix = Environment.OSVersion.Platform == PlatformID.Win32NT ? ".exe" : string.Empty;

		public static readonly string PsqlExe = "psql" + ExeSuffix;
		public static readonly string PgDumpExe = "pg_dump" + ExeSuffix;
		public static readonly string PgRestoreExe = "pg_restore" + ExeSuffix;
		public static readonly string PgBaseBackupExe = "pg_basebackup" + ExeSuffix;
		public static readonly string PgCombineBackupExe = "pg_combinebackup" + ExeSuffix;

		/// <summary>The tool's path in the connection's bin folder, or its bare name (looked up on the PATH) when none is set.</summary>
		public static string GetPostgreSqlFilePath(ILocalPostgreSqlConnectionInfo connectionInfo, string fileName)
		{
			var folder = connectionInfo?.PathToBinFolder;
			return string.IsNullOrWhiteSpace(folder) ? fileName : Path.Combine(folder.Trim(), fileName);
		}
	}
}
