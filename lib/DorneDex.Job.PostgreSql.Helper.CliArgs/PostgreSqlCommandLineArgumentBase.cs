using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DorneDex.Data.Common.Meta;
using DorneDex.Job.PostgreSql.Impl;
using DorneDex.Job.PostgreSql.Impl.Local;

namespace DorneDex.Job.PostgreSql.Helper.CliArgs
{
	/// <summary>
	/// The command lines of the PostgreSQL tools (psql, pg_dump, pg_restore, pg_basebackup) for one
	/// tools version (null: the newest). Every tool connects to the connection's ConnectionHost and
	/// ConnectionPort (the SSH tunnel's local end over SSH) and never asks for a password
	/// (--no-password): it comes from PGPASSWORD or the password file. psql runs without the
	/// user's psqlrc (-X). The templates hold "{0}" for the query or file, filled by string.Format.
	/// </summary>
	public abstract class PostgreSqlCommandLineArgumentBase
	{
		private const string NoPassword = " --no-password";

		protected PostgreSqlCommandLineArgumentBase(Version version)
		{
			Version = version;
		}

		/// <summary>The tools' version these command lines are for; null when unknown.</summary>
		public Version Version { get; }

		protected static StringBuilder ConnectionArgs(ILocalPostgreSqlConnectionInfo connectionInfo, string dbName)
		{
			return PostgreSqlCommandLineArgumentHelper.GetCommandConnectionArgs(connectionInfo.ConnectionHost, connectionInfo.ConnectionPort,
				connectionInfo.Login, string.IsNullOrEmpty(dbName) ? connectionInfo.DefaultDatabaseName : dbName).Append(NoPassword);
		}

		/// <summary>psql running the query "{0}" with its result as an HTML table.</summary>
		public virtual string GetPsqlExecuteTemplate(ILocalPostgreSqlConnectionInfo connectionInfo, string dbName)
		{
			return ConnectionArgs(connectionInfo, dbName).Append(" -X -c \"{0}\" --html").ToString();
		}

		/// <summary>psql running the query "{0}" (stopping at the first error) with its plain output.</summary>
		public virtual string GetPsqlExecuteWithoutTemplate(ILocalPostgreSqlConnectionInfo connectionInfo, string dbName)
		{
			return ConnectionArgs(connectionInfo, dbName).Append(" -X -v ON_ERROR_STOP=1 -c \"{0}\"").ToString();
		}

		/// <summary>psql running the script file "{0}" (stopping at the first error).</summary>
		public virtual string GetPsqlExecFileTemplate(ILocalPostgreSqlConnectionInfo connectionInfo, string dbName)
		{
			return ConnectionArgs(connectionInfo, dbName).Append(" -X -v ON_ERROR_STOP=1 -f \"{0}\"").ToString();
		}

		/// <summary>pg_restore of a custom or tar archive into dbName.</summary>
		public virtual string GetForRestore(ILocalPostgreSqlConnectionInfo connectionInfo, string dbName, string dumpFile)
		{
			return ConnectionArgs(connectionInfo, dbName).Append(' ').Append(Quote(dumpFile)).ToString();
		}

		/// <summary>psql replaying a plain dump into dbName.</summary>
		public virtual string GetForRestoreByPlain(ILocalPostgreSqlConnectionInfo connectionInfo, string dbName, string dumpFile)
		{
			return ConnectionArgs(connectionInfo, dbName).Append(" -X --file=").Append(Quote(dumpFile)).ToString();
		}

		/// <summary>
		/// pg_dump of dbName: the connection, then the custom arguments as typed, then each option
		/// that differs from pg_dump's default and that the custom arguments do not already give
		/// (and that this version of pg_dump has).
		/// </summary>
		public virtual string GetArgsForDump(ILocalPostgreSqlConnectionInfo connectionInfo, string dbName, PostgreSqlBackupOptions backupOptions)
		{
			var args = ConnectionArgs(connectionInfo, dbName);
			if (!string.IsNullOrWhiteSpace(backupOptions.CustomArguments))
			{
				args.Append(' ').Append(backupOptions.CustomArguments.Trim());
			}

			return CliParameterAttribute.ApplyAttribytes(args.ToString(), backupOptions, StringComparison.CurrentCulture, GetUnsupportedDumpParameters().ToArray());
		}

		/// <summary>
		/// pg_basebackup of the whole cluster into the options' BackupPath (plain files, WAL
		/// streamed, fast checkpoint); incremental against IncrementalManifest when it is set
		/// (pg_basebackup 17 and later).
		/// </summary>
		public virtual string GetArgsForBaseBackup(ILocalPostgreSqlConnectionInfo serverConnectionInfo, LocalPostgreSqlBackupOptions backup)
		{
			var args = PostgreSqlCommandLineArgumentHelper.GetCommandConnectionArgs(serverConnectionInfo.ConnectionHost, serverConnectionInfo.ConnectionPort,
					serverConnectionInfo.Login, serverConnectionInfo.DefaultDatabaseName)
				.Append(NoPassword)
				.Append(" --pgdata=").Append(Quote(backup.BackupPath))
				.Append(" --format=plain --wal-method=stream --checkpoint=fast");
			if (!string.IsNullOrEmpty(backup.IncrementalManifest))
			{
				args.Append(" --incremental=").Append(Quote(backup.IncrementalManifest));
			}

			if (!string.IsNullOrWhiteSpace(backup.CustomArguments))
			{
				args.Append(' ').Append(backup.CustomArguments.Trim());
			}

			return args.ToString();
		}

		/// <summary>Ends every other session of dbName, so it can be dropped (PostgreSQL 9.2 and later: pg_stat_activity.pid).</summary>
		internal virtual string GetRevokeConnectionQuery(string dbName) =>
			"select pg_terminate_backend(pg_stat_activity.pid) from pg_stat_activity where datname = '" + dbName?.Replace("'", "''") + "' and pid <> pg_backend_pid(); ";

		/// <summary>pg_dump options this version does not have (left out even when set): --oids went in pg_dump 12 (an unknown version counts as the newest).</summary>
		protected virtual IEnumerable<string> GetUnsupportedDumpParameters()
		{
			if (Version == null || Version.Major >= 12)
			{
				yield return "--oids";
			}
		}

		/// <summary>A double-quoted argument (backslashes before a quote or the end doubled, quotes escaped).</summary>
		protected static string Quote(string value)
		{
			var escaped = System.Text.RegularExpressions.Regex.Replace(value ?? string.Empty, @"(\\*)""", @"$1$1\""");
			escaped = System.Text.RegularExpressions.Regex.Replace(escaped, @"(\\+)$", "$1$1");
			return "\"" + escaped + "\"";
		}
	}
}
