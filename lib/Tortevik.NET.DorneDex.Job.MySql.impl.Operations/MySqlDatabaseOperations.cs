using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Net.Tortevik.DorneDex.Job.Business.Base;
using Net.Tortevik.DorneDex.Job.Business.Common;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Net.Tortevik.DorneDex.Job.Business.Interface.Restore;
using Net.Tortevik.DorneDex.Log.Backup;
using NLog;
using Tortevik.NET.DorneDex.Job.MySql.Def;
using Tortevik.NET.DorneDex.Job.MySql.Helpers;
using Tortevik.NET.DorneDex.Job.MySql.impl.Connection;

namespace Tortevik.NET.DorneDex.Job.MySql.impl.Operations
{
	/// <summary>
	/// A MySQL (or MariaDB) server's operations, all through its command-line tools: the mysql
	/// client for queries and restores, mysqldump for full backups (DumpHelper) and the binary logs
	/// for incremental ones (BackupOperations.BackupInc).
	/// </summary>
	public class MySqlDatabaseOperations : BaseDatabaseOperations
	{
		/// <summary>The object name the incremental (binary log) backups of a job are kept under.</summary>
		public const string BinLogName = "BinLog";

		public MySqlDatabaseOperations(MySqlConnectionInfo connectionInfo)
			: base(connectionInfo)
		{
			MySqlConnection = connectionInfo;
		}

		public MySqlConnectionInfo MySqlConnection { get; }

		public override string BinLogObjectName => BinLogName;

		private static Logger Log => LogManager.GetCurrentClassLogger();

		private bool PasswordInEnv => MySqlDef.PasswordInEnv;

		public override string[] GetSystemDatabases()
		{
			return MySqlDef.SystemDb.Split(',');
		}

		public override string[] GetDatabases()
		{
			using (var connection = MySqlConnection.OpenMySqlConnection(MySqlDef.DefaultDatabase, PasswordInEnv))
			{
				return connection.MySqlCliConnectionHandler.ExecuteQuery<string>(MySqlDef.SelectDatabasesSqlStatement, CancellationToken.None)
					.Select(x => x.Item1)
					.ToArray();
			}
		}

		public override XElement GetVersionInfo()
		{
			var version = GetShortVersionInfo();
			var serverVersion = new Business.MySqlServerVersion(version);
			return new XElement("VersionInfo",
				new XAttribute("Version", version ?? string.Empty),
				new XAttribute("Edition", serverVersion.Edition ?? string.Empty),
				new XAttribute("Major", serverVersion.Major),
				new XAttribute("Minor", serverVersion.Minor),
				new XAttribute("Trivial", serverVersion.Trivial));
		}

		/// <summary>The server's VERSION() text, e.g. "10.11.6-MariaDB-0+deb12u1" or "8.0.36".</summary>
		protected override string DoGetShortVersionInfo()
		{
			using (var connection = MySqlConnection.OpenMySqlConnection(MySqlDef.DefaultDatabase, PasswordInEnv))
			{
				return connection.MySqlCliConnectionHandler.ExecuteQuery<string>("SELECT VERSION();", CancellationToken.None)
					.Select(x => x.Item1)
					.FirstOrDefault();
			}
		}

		public override bool CheckConnection(out string errorMessage)
		{
			if (TestConnection(out var exception))
			{
				errorMessage = null;
				return true;
			}

			errorMessage = exception.Message;
			return false;
		}

		protected override void DoTestConnection()
		{
			using (var connection = MySqlConnection.OpenMySqlConnection(MySqlDef.DefaultDatabase, PasswordInEnv))
			{
				connection.MySqlCliConnectionHandler.ExecuteQuery<int>("SELECT 1;", CancellationToken.None);
			}
		}

		/// <summary>
		/// Runs a script through the mysql client; the predefined variables become user variables
		/// (SET @name = value;) before it. The client's output is handed to onReciveMessage.
		/// </summary>
		public override void ExecuteScript(string script, Dictionary<string, object> preDefinedVariables, CancellationToken cancellationToken,
			EventHandler<(bool isError, string message)> onReciveMessage = null, TimeSpan? timeout = null)
		{
			var file = Path.Combine(Path.GetTempPath(), "mysql-script-" + Guid.NewGuid().ToString("N") + ".sql");
			try
			{
				File.WriteAllText(file, GetVariablesPrologue(preDefinedVariables) + script, new UTF8Encoding(false));
				using (var connection = MySqlConnection.OpenMySqlConnection(MySqlDef.DefaultDatabase, PasswordInEnv))
				{
					string output;
					try
					{
						output = connection.MySqlCliConnectionHandler.ExecuteFile(new FileInfo(file), cancellationToken, (int?)timeout?.TotalSeconds);
					}
					catch (InvalidOperationException e)
					{
						onReciveMessage?.Invoke(this, (true, e.Message));
						throw;
					}

					if (!string.IsNullOrEmpty(output))
					{
						onReciveMessage?.Invoke(this, (false, output));
					}
				}
			}
			finally
			{
				File.Delete(file);
			}
		}

		protected override IEnumerable<object[]> ExecuteParametersQuery(string script, Dictionary<string, object> preDefinedVariables, Type[] cols)
		{
			string[][] rows;
			using (var connection = MySqlConnection.OpenMySqlConnection(MySqlDef.DefaultDatabase, PasswordInEnv))
			{
				var html = connection.MySqlCliConnectionHandler.ExecuteQueryHtml(GetVariablesPrologue(preDefinedVariables) + script, CancellationToken.None);
				rows = global::Net.Tortevik.DorneDex.Job.CliConnection.CliConnectionHandlerBase.ParseHtmlTable(html).ToArray();
			}

			return rows.Select(row => cols.Select((type, i) => ConvertCell(i < row.Length ? row[i] : null, type)).ToArray()).ToArray();
		}

		private static object ConvertCell(string text, Type type)
		{
			if (text == null || text == "NULL")
			{
				return null;
			}

			var target = Nullable.GetUnderlyingType(type) ?? type;
			return target == typeof(string) ? text : Convert.ChangeType(text, target, CultureInfo.InvariantCulture);
		}

		/// <summary>SET @name = 'value'; for each variable (strings quoted and escaped, numbers as they are, null as NULL).</summary>
		internal static string GetVariablesPrologue(Dictionary<string, object> variables)
		{
			if (variables == null || variables.Count == 0)
			{
				return string.Empty;
			}

			var sb = new StringBuilder();
			foreach (var pair in variables)
			{
				var name = new string(pair.Key.TrimStart('@').Where(c => char.IsLetterOrDigit(c) || c == '_').ToArray());
				sb.Append("SET @").Append(name).Append(" = ").Append(ToSqlLiteral(pair.Value)).Append(";\n");
			}

			return sb.ToString();
		}

		internal static string ToSqlLiteral(object value)
		{
			switch (value)
			{
				case null:
					return "NULL";
				case bool b:
					return b ? "1" : "0";
				case sbyte _:
				case byte _:
				case short _:
				case ushort _:
				case int _:
				case uint _:
				case long _:
				case ulong _:
				case decimal _:
				case double _:
				case float _:
					return Convert.ToString(value, CultureInfo.InvariantCulture);
				case DateTime d:
					return "'" + d.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "'";
				default:
					return "'" + Convert.ToString(value, CultureInfo.InvariantCulture).Replace("\\", "\\\\").Replace("'", "''") + "'";
			}
		}

		/// <summary>
		/// A full backup is one mysqldump of the database (with the binary log position when the
		/// server keeps binary logs, so incremental backups can follow); an incremental one takes
		/// the binary logs written since.
		/// </summary>
		protected override DatabaseBackupMediaInfo DoBackupDatabase(IJobInfo jobInfo, string databaseName, string outFileName, ObjectType objectType, CancellationToken cancellationToken)
		{
			if (objectType == ObjectType.DatabaseIncBackup)
			{
				return this.BackupInc(jobInfo, databaseName, cancellationToken);
			}

			var engine = GetEngine();
			var flushLogs = BinLogData.GetBinLogData(MySqlConnection, cancellationToken).LogBin.Value == BinLogData.LogBin.On;
			return this.BackupFull(jobInfo, databaseName, outFileName, flushLogs, engine, cancellationToken);
		}

		/// <summary>The dump's schema hash and the binary log it starts at, when the request asks for them.</summary>
		protected override void DoGetDatabaseLogInfo(RequestBackupMediaInfo request, out string databaseHash, out string lastBinLog)
		{
			databaseHash = null;
			lastBinLog = null;
			if (request.WithDatabaseHash)
			{
				var tempFile = Path.Combine(Path.GetTempPath(), "mysql-schema-" + Guid.NewGuid().ToString("N") + ".sql");
				databaseHash = DumpHelper.GetDatabaseSchemaHash(MySqlConnection, PasswordInEnv, request.DatabaseName, tempFile, CancellationToken.None);
			}

			if (request.WithLastBinLog)
			{
				// As the binary log index names it ("./binlog.000042", or with its folder): the
				// incremental backup starts at that line of the index.
				var name = DumpHelper.ExtractStartBinlogFileName(request.Path);
				lastBinLog = name == null ? null : BinLogData.GetBinLogData(MySqlConnection, CancellationToken.None).EnumerateBinLogs(null, null)
					.Select(x => x.IndexName).FirstOrDefault(x => Path.GetFileName(x) == name) ?? name;
			}
		}

		internal MySqlEngine GetEngine()
		{
			var version = GetShortVersionInfo() ?? string.Empty;
			return version.IndexOf("MariaDB", StringComparison.OrdinalIgnoreCase) >= 0 ? MySqlEngine.MariaDB : MySqlEngine.Unknown;
		}

		/// <summary>Drops and creates the database, then runs the dumps (full first, then the rest in order) into it.</summary>
		public override void RestoreDatabase(string dbName, Dictionary<FileInfo, ObjectType> restorePoint, IRestoreOptions restoreOptions, CancellationToken cancellationToken)
		{
			RestoreFiles(dbName, restorePoint.OrderBy(x => x.Value == ObjectType.DatabaseIncBackup ? 1 : 0).Select(x => x.Key), cancellationToken);
		}

		public override void RestoreDatabase(string targetDatabaseName, IEnumerable<IRestorePointInfo> backups, IRestoreOptions restoreOptions, CancellationToken cancellationToken)
		{
			RestoreFiles(targetDatabaseName, backups.OrderBy(x => x.BackupAt).Select(x => x.BackupFile), cancellationToken);
		}

		private void RestoreFiles(string dbName, IEnumerable<FileInfo> files, CancellationToken cancellationToken)
		{
			Log.Debug("{0}. Begin. DbName: \"{1}\".", nameof(RestoreFiles), dbName);
			using (var connection = MySqlConnection.OpenMySqlConnection(MySqlDef.DefaultDatabase, PasswordInEnv))
			{
				RestoreHelper.RecreateDb(connection.MySqlCliConnectionHandler, dbName, false, cancellationToken);
			}

			using (var connection = MySqlConnection.OpenMySqlConnection(dbName, PasswordInEnv))
			{
				foreach (var file in files)
				{
					cancellationToken.ThrowIfCancellationRequested();
					// A dump made with --databases creates and selects the database it was made of: without
					// those lines it runs into dbName, and a restore under another name leaves the original.
					var script = new FileInfo(Path.GetTempFileName());
					try
					{
						File.WriteAllLines(script.FullName, File.ReadLines(file.FullName).Where(x => !x.StartsWith("CREATE DATABASE ", StringComparison.Ordinal) && !x.StartsWith("USE `", StringComparison.Ordinal)));
						connection.MySqlCliConnectionHandler.ExecuteFile(script, cancellationToken);
					}
					finally
					{
						script.Delete();
					}
				}
			}

			Log.Debug("{0}. Return.", nameof(RestoreFiles));
		}

		/// <summary>A dump is sound when it is there, not empty, and (with comments on) ends with mysqldump's "Dump completed" line.</summary>
		public override void VerifyBackupFile(string pathToBackup, out string[] warningList, out string[] errorList, IDatabaseBackupOptions databaseBackupOptions, CancellationToken cancellationToken)
		{
			var warnings = new List<string>();
			var errors = new List<string>();
			var file = new FileInfo(pathToBackup);
			if (!file.Exists)
			{
				errors.Add("The backup file is missing: \"" + pathToBackup + "\".");
			}
			else if (file.Length == 0)
			{
				errors.Add("The backup file is empty: \"" + pathToBackup + "\".");
			}
			else if ((databaseBackupOptions as MySqlBackupOptions)?.SQLIncludeComments != false)
			{
				var tail = File.ReadLines(pathToBackup).Reverse().Take(5).ToArray();
				if (!tail.Any(x => x.StartsWith("-- Dump completed", StringComparison.Ordinal)))
				{
					warnings.Add("The backup file does not end with mysqldump's \"Dump completed\" line: \"" + pathToBackup + "\".");
				}
			}

			warningList = warnings.ToArray();
			errorList = errors.ToArray();
		}

		/// <summary>mysqldump's --version line and its path.</summary>
		public override (string, string) GetBackupToolsInfo()
		{
			var path = MySqlDef.GetMySqlToolsPath(MySqlConnection, MySqlDef.MySqlDumpProgram);
			var psi = new ProcessStartInfo(path, "--version")
			{
				UseShellExecute = false,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
				CreateNoWindow = true
			};
			using (var process = Process.Start(psi))
			{
				var output = process.StandardOutput.ReadToEnd();
				process.WaitForExit();
				return (output.Trim(), path);
			}
		}

		/// <summary>MySQL has no RENAME DATABASE.</summary>
		public override void RenameDb(string oldName, string newName)
		{
			throw new NotSupportedException("MySQL cannot rename a database.");
		}

		public override void DeleteDb(string dbname)
		{
			using (var connection = MySqlConnection.OpenMySqlConnection(MySqlDef.DefaultDatabase, PasswordInEnv))
			{
				RestoreHelper.RecreateDb(connection.MySqlCliConnectionHandler, dbname, true, CancellationToken.None);
			}
		}
	}
}
