using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Net.Tortevik.DorneDex.Job.CliConnection;
using Tortevik.NET.DorneDex.Job.MySql.Def;

namespace Tortevik.NET.DorneDex.Job.MySql.impl.Connection
{
	/// <summary>
	/// Runs queries and scripts through the mysql client of the connection's tool folder
	/// (MySqlDef.GetMySqlToolsPath), against dbName; over SSH it talks to the tunnel's local end,
	/// as MySqlCliArgsHelper's templates say. The password goes on the command line, or in
	/// MYSQL_PWD when passwordInEnv is set.
	/// </summary>
	public class MySqlCliConnectionHandler : CliConnectionHandlerBase
	{
		private const string SqlStatementPlaceholder = "<Sql statement>";
		private const string FilePathPlaceholder = "\"<file path>\"";

		private readonly MySqlConnectionInfo _connectionInfo;
		private readonly string _dbName;
		private readonly bool _passwordInEnv;

		public MySqlCliConnectionHandler(MySqlConnectionInfo connectionInfo, string dbName, bool passwordInEnv)
		{
			_connectionInfo = connectionInfo ?? throw new ArgumentNullException(nameof(connectionInfo));
			_dbName = dbName;
			_passwordInEnv = passwordInEnv;
		}

		public override IDatabaseConnectionInfo ConnectionInfo => _connectionInfo;

		public override int ExitTimeOutSec => Math.Max(_connectionInfo.Timeout, MySqlConnectionInfo.DefaultTimeout) * 10;

		protected override string ExePath => MySqlDef.GetMySqlToolsPath(_connectionInfo, MySqlDef.MySqlProgram);

		protected override Dictionary<string, string> EnviromentVars =>
			_passwordInEnv
				? new Dictionary<string, string> { { MySqlDef.MySqlPasswordEnvVarName, _connectionInfo.Password ?? string.Empty } }
				: null;

		protected override string GetArgumentUnformatedResult(string query)
		{
			return MySqlCliArgsHelper.GetMySqlCommandWithoutQueryTemplate(_connectionInfo, _dbName, _passwordInEnv)
				.Replace(SqlStatementPlaceholder, MySqlCliArgsHelper.EscapeQuoted(query)) + DatabaseArgument;
		}

		protected override string GetCliArgumentString(string query)
		{
			return MySqlCliArgsHelper.GetMySqlCommandQueryTemplate(_connectionInfo, _dbName, _passwordInEnv)
				.Replace(SqlStatementPlaceholder, MySqlCliArgsHelper.EscapeQuoted(query)) + DatabaseArgument;
		}

		/// <summary>The import template reads the script by shell redirection: here the script is written to the client's input instead.</summary>
		protected override string GetCliArgumentString(FileInfo fileInfo)
		{
			return MySqlCliArgsHelper.GetMySqlCommandImportTemplate(_connectionInfo, _dbName, _passwordInEnv)
				.Replace(FilePathPlaceholder, string.Empty).Replace("<", string.Empty).TrimEnd();
		}

		protected override string GetStandardInput(FileInfo fileInfo)
		{
			return File.ReadAllText(fileInfo.FullName, Encoding.UTF8);
		}

		protected override Exception CreateCliException(Process process, int exitCode, string output)
		{
			return GetMySqlCliException(_connectionInfo, process, output);
		}

		/// <summary>The default database of a query (the query and plain templates leave it out).</summary>
		private string DatabaseArgument => string.IsNullOrEmpty(_dbName) ? string.Empty : " \"" + MySqlCliArgsHelper.EscapeQuoted(_dbName) + "\"";

		/// <summary>
		/// The error of a mysql tool that failed: the tool's own message ("ERROR 1045 (28000): Access
		/// denied ..." or "mysqldump: Got error: 1049: Unknown database ..."), with the server it
		/// talked to; the password never shows. MySqlErrorCode is the server's error number when the
		/// message carries one.
		/// </summary>
		public static InvalidOperationException GetMySqlCliException(MySqlConnectionInfo connectionInfo, Process process, string processOutput)
		{
			var output = (processOutput ?? string.Empty).Trim();
			if (!string.IsNullOrEmpty(connectionInfo?.Password))
			{
				output = output.Replace(connectionInfo.Password, "xxxxxxxxx");
			}

			int exitCode;
			try
			{
				exitCode = process != null && process.HasExited ? process.ExitCode : -1;
			}
			catch (InvalidOperationException)
			{
				exitCode = -1;
			}

			var tool = process != null ? Path.GetFileNameWithoutExtension(process.StartInfo.FileName) : "mysql";
			var message = string.IsNullOrEmpty(output)
				? $"{tool} exited with code {exitCode}."
				: output;
			var exception = new InvalidOperationException(message);
			var code = ParseErrorCode(output);
			if (code.HasValue)
			{
				exception.Data["MySqlErrorCode"] = code.Value;
			}

			exception.Data["ExitCode"] = exitCode;
			if (connectionInfo != null)
			{
				exception.Data["Server"] = connectionInfo.UseSsh ? "localhost:" + connectionInfo.SshMappedPort : connectionInfo.ServerHost + ":" + connectionInfo.ServerPort;
			}

			return exception;
		}

		/// <summary>The server error number in a mysql/mysqldump message ("ERROR 1045 (28000)", "Got error: 1049:"), else null.</summary>
		public static int? ParseErrorCode(string output)
		{
			if (string.IsNullOrEmpty(output))
			{
				return null;
			}

			var match = Regex.Match(output, @"(?:ERROR|Got error:|error:)\s*(\d{4,5})\b", RegexOptions.IgnoreCase);
			return match.Success ? int.Parse(match.Groups[1].Value) : (int?)null;
		}
	}
}
