using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using Net.Tortevik.DorneDex.Job.Business.Common.Job;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Net.Tortevik.DorneDex.Job.Business.Interface.Restore;
using Net.Tortevik.DorneDex.Tools;
using NLog;
using Tortevik.NET.DorneDex.Job.Sql.Impl;
using Tortevik.SqlServerMeta.ServerFeature;

namespace Tortevik.NET.DorneDex.Job.Sql.Business
{
	/// <summary>
	/// SQL Server work shared by the SQL jobs: connections and commands built from a job's
	/// connection settings, the server's version, the BACKUP and RESTORE statements (names, files
	/// and texts go as parameters; only sizes from the job's enums are written in), and reading
	/// query answers into objects.
	/// </summary>
	public static class SqlServerHelper
	{
		private const string InstanceRegistryKey = @"Software\Microsoft\MSSQLServer\MSSQLServer";

		private static Logger Log => LogManager.GetCurrentClassLogger();

		/// <summary>
		/// A statement with its parameters (names with their '@').
		/// </summary>
		public sealed class SqlBatch
		{
			public SqlBatch(string text, IDictionary<string, object> parameters = null)
			{
				Text = text;
				Parameters = parameters == null ? new Dictionary<string, object>() : new Dictionary<string, object>(parameters);
			}

			public string Text { get; }

			public Dictionary<string, object> Parameters { get; }

			public override string ToString() => Text;
		}

		#region Connections and commands

		/// <summary>
		/// A connection (not opened) to the server of <paramref name="connectionInfo"/>; a null
		/// database opens the connection's default database, an empty one the login's default.
		/// </summary>
		public static SqlConnection CreateSqlConnection(IDatabaseConnectionInfo connectionInfo, string initialDatabase = null, bool asynchronousProcessing = true)
		{
			if (connectionInfo == null)
				throw new ArgumentNullException(nameof(connectionInfo));

			return new SqlConnection(connectionInfo.GetConnectionString(initialDatabase ?? connectionInfo.DefaultDatabaseName, asynchronousProcessing));
		}

		/// <summary>
		/// A text command on <paramref name="connection"/>; a null timeout keeps the command's default.
		/// </summary>
		public static SqlCommand CreateCommand(SqlConnection connection, string commandText, int? timeoutSeconds = null)
		{
			var command = connection.CreateCommand();
			command.CommandType = CommandType.Text;
			command.CommandText = commandText;
			if (timeoutSeconds.HasValue)
				command.CommandTimeout = timeoutSeconds.Value;
			return command;
		}

		/// <summary>
		/// Opens a connection to the default database; false with the error's messages when it fails.
		/// </summary>
		public static bool CheckConnection(IDatabaseConnectionInfo connectionInfo, out string errorMessage)
		{
			try
			{
				using (var connection = CreateSqlConnection(connectionInfo))
				{
					connection.Open();
				}

				errorMessage = string.Empty;
				return true;
			}
			catch (Exception e)
			{
				Log.Debug(e, "{0}. Server: \"{1}\".", nameof(CheckConnection), connectionInfo?.Server);
				errorMessage = e.GetFullMessage((byte)128, " > ");
				return false;
			}
		}

		/// <summary>
		/// Adds the batch's parameters to the command: strings as NVARCHAR, null as DBNull.
		/// </summary>
		private static void AddParameters(SqlCommand command, IDictionary<string, object> parameters)
		{
			foreach (var pair in parameters)
			{
				var parameter = command.Parameters.AddWithValue(pair.Key, pair.Value ?? DBNull.Value);
				if (pair.Value is string)
				{
					parameter.SqlDbType = SqlDbType.NVarChar;
					parameter.Size = -1;
				}
			}
		}

		/// <summary>
		/// Runs each batch in order on the open connection; the first failing batch throws.
		/// </summary>
		public static void ExecuteBatches(SqlConnection connection, IEnumerable<SqlBatch> batches, int timeoutSeconds, CancellationToken cancellationToken)
		{
			foreach (var batch in batches)
			{
				cancellationToken.ThrowIfCancellationRequested();
				Log.Trace("{0}. Executing: \"{1}\".", nameof(ExecuteBatches), batch.Text);
				using (var command = CreateCommand(connection, batch.Text, timeoutSeconds))
				{
					AddParameters(command, batch.Parameters);
					command.ExecuteNonQueryAsync(cancellationToken).GetAwaiter().GetResult();
				}
			}
		}

		#endregion

		#region Version

		private const string VersionQuery = "SELECT CAST(SERVERPROPERTY('ProductVersion') AS NVARCHAR(128)), CAST(SERVERPROPERTY('ProductLevel') AS NVARCHAR(128)), CAST(SERVERPROPERTY('Edition') AS NVARCHAR(128)), CAST(SERVERPROPERTY('EngineEdition') AS INT), CAST(SERVERPROPERTY('MachineName') AS NVARCHAR(128)), CAST(SERVERPROPERTY('InstanceName') AS NVARCHAR(128))";

		private static string[] ReadVersionRow(SqlConnection connection)
		{
			using (var command = CreateCommand(connection, VersionQuery, ConnectionDefs.LocalSqlShortTimeout))
			using (var reader = command.ExecuteReader())
			{
				if (!reader.Read())
					return new string[6];
				return Enumerable.Range(0, 6).Select(i => reader.IsDBNull(i) ? null : Convert.ToString(reader.GetValue(i), CultureInfo.InvariantCulture)).ToArray();
			}
		}

		/// <summary>
		/// The server's version as the elements of the job's "SqlServerVersionInfo" node.
		/// </summary>
		public static XElement[] GetSqlServerVersion(SqlConnection connection)
		{
			var row = ReadVersionRow(connection);
			return CreateVersionElements(row[0], row[1], row[2], row[3], row[4], row[5]);
		}

		/// <summary>
		/// One element a property, empty ones left out; "Name" is the product's name
		/// (<see cref="GetProductName"/>).
		/// </summary>
		public static XElement[] CreateVersionElements(string productVersion, string productLevel, string edition, string engineEdition, string machineName, string instanceName)
		{
			var values = new[]
			{
				("Name", GetProductName(productVersion)),
				("ProductVersion", productVersion),
				("ProductLevel", productLevel),
				("Edition", edition),
				("EngineEdition", engineEdition),
				("MachineName", machineName),
				("InstanceName", instanceName)
			};
			return values.Where(x => !string.IsNullOrEmpty(x.Item2)).Select(x => new XElement(x.Item1, x.Item2)).ToArray();
		}

		/// <summary>
		/// A short text of the server's version: "SQL Server 2019 (15.0.2000.5 RTM) Express Edition (64-bit)".
		/// </summary>
		public static string GetSqlServerVersionString(SqlConnection connection)
		{
			var row = ReadVersionRow(connection);
			return FormatVersionString(row[0], row[1], row[2]);
		}

		public static string FormatVersionString(string productVersion, string productLevel, string edition)
		{
			var details = string.Join(" ", new[] { productVersion, productLevel }.Where(x => !string.IsNullOrEmpty(x)));
			var text = GetProductName(productVersion);
			if (details.Length != 0)
				text += " (" + details + ")";
			if (!string.IsNullOrEmpty(edition))
				text += " " + edition;
			return text;
		}

		/// <summary>
		/// The product's name from the version number: 10.0 is 2008, 10.50 is 2008 R2, 16 is 2022;
		/// an unknown or unreadable version gives "SQL Server".
		/// </summary>
		public static string GetProductName(string productVersion)
		{
			if (!Version.TryParse(productVersion ?? string.Empty, out var version))
				return "SQL Server";

			string year;
			switch (version.Major)
			{
				case 8: year = "2000"; break;
				case 9: year = "2005"; break;
				case 10: year = version.Minor >= 50 ? "2008 R2" : "2008"; break;
				case 11: year = "2012"; break;
				case 12: year = "2014"; break;
				case 13: year = "2016"; break;
				case 14: year = "2017"; break;
				case 15: year = "2019"; break;
				case 16: year = "2022"; break;
				default: year = null; break;
			}

			return year == null ? "SQL Server " + version.Major + ".0" : "SQL Server " + year;
		}

		#endregion

		#region Server settings

		/// <summary>
		/// A value of the instance's registry key (e.g. "BackupDirectory"), read by the server
		/// (xp_instance_regread); null when it has none.
		/// </summary>
		public static string GetServerRegValue(IDatabaseConnectionInfo connectionInfo, string valueName)
		{
			using (var connection = CreateSqlConnection(connectionInfo, "master"))
			{
				connection.Open();
				using (var command = CreateCommand(connection, "DECLARE @value NVARCHAR(4000); EXEC [master].[dbo].[xp_instance_regread] N'HKEY_LOCAL_MACHINE', @key, @name, @value OUTPUT; SELECT @value;", ConnectionDefs.LocalSqlShortTimeout))
				{
					AddParameters(command, new Dictionary<string, object> { { "@key", InstanceRegistryKey }, { "@name", valueName } });
					var value = command.ExecuteScalar();
					return value == null || value is DBNull ? null : (string)value;
				}
			}
		}

		#endregion

		#region Backup files

		/// <summary>
		/// The backup type a file name's suffix tells (none: full; "diff", "log", "logcopy", "fullcopy").
		/// </summary>
		public static SqlBackupType GetBackupTypeBySuffix(string suffix)
		{
			return JobHelper.GetBackupTypeBySuffix(suffix ?? string.Empty);
		}

		/// <summary>
		/// The file name patterns of a SQL job's backups: native (.bak) and scripted (.sql), packed or not.
		/// </summary>
		public static IEnumerable<string> GetBackupExtensionPatterns()
		{
			return new MSSqlServerFeatures().GetBackupFileExtensionPatterns()
			                                .Union(new RemoteMSSqlServerFeatures().GetBackupFileExtensionPatterns())
			                                .ToArray();
		}

		#endregion

		#region BACKUP

		/// <summary>
		/// The BACKUP statement of one database: DATABASE for full and differential backups, LOG for
		/// log backups; COPY_ONLY for the copy types or when the options ask for it (a differential
		/// can't be copy-only); the options' checksum, compression, block, transfer and buffer sizes.
		/// Folder and incremental backups are not SQL Server's: they throw.
		/// </summary>
		public static SqlBatch BuildBackupBatch(string databaseName, string fileName, SqlBackupType backupType, DatabaseBackupOptions options, string backupSetName = null, string description = null)
		{
			if (string.IsNullOrEmpty(databaseName))
				throw new ArgumentNullException(nameof(databaseName));
			if (string.IsNullOrEmpty(fileName))
				throw new ArgumentNullException(nameof(fileName));

			options = options ?? new DatabaseBackupOptions();
			var copyOnlyOption = options.CopyOnly.GetValueOrDefault();
			string target;
			var with = new List<string> { "INIT" };
			switch (backupType)
			{
				case SqlBackupType.Full:
				case SqlBackupType.FullCopy:
					target = "DATABASE";
					if (backupType == SqlBackupType.FullCopy || copyOnlyOption)
						with.Add("COPY_ONLY");
					break;
				case SqlBackupType.Diff:
					target = "DATABASE";
					with.Add("DIFFERENTIAL");
					break;
				case SqlBackupType.LogTran:
				case SqlBackupType.LogTranCopy:
					target = "LOG";
					if (backupType == SqlBackupType.LogTranCopy || copyOnlyOption)
						with.Add("COPY_ONLY");
					break;
				default:
					throw new NotSupportedException($"SQL Server has no {backupType} backup.");
			}

			var parameters = new Dictionary<string, object> { { "@database", databaseName }, { "@file", fileName } };
			if (!string.IsNullOrEmpty(backupSetName))
			{
				with.Add("NAME = @name");
				parameters.Add("@name", backupSetName);
			}

			if (!string.IsNullOrEmpty(description))
			{
				with.Add("DESCRIPTION = @description");
				parameters.Add("@description", description);
			}

			if (options.EnableCheckSum)
				with.Add("CHECKSUM");

			switch (options.NativeBackupCompression)
			{
				case NativeBackupCompression.Compress:
					with.Add("COMPRESSION");
					break;
				case NativeBackupCompression.DontCompress:
					with.Add("NO_COMPRESSION");
					break;
			}

			var blockSize = GetBlockSizeBytes(options.BlockSize);
			if (blockSize.HasValue)
				with.Add("BLOCKSIZE = " + blockSize.Value.ToString(CultureInfo.InvariantCulture));

			var maxTransferSize = GetMaxTransferSizeBytes(options.MaxTransferSize);
			if (maxTransferSize.HasValue)
				with.Add("MAXTRANSFERSIZE = " + maxTransferSize.Value.ToString(CultureInfo.InvariantCulture));

			if (options.EnableBufferCount && options.BufferCount > 0)
				with.Add("BUFFERCOUNT = " + options.BufferCount.ToString(CultureInfo.InvariantCulture));

			with.Add("STATS = 10");

			return new SqlBatch($"BACKUP {target} @database TO DISK = @file WITH {string.Join(", ", with)}", parameters);
		}

		/// <summary>
		/// BLOCKSIZE in bytes: 512 for Bytes512 up to 65536; null for the server's default.
		/// </summary>
		public static int? GetBlockSizeBytes(BlockSize blockSize)
		{
			if (blockSize == BlockSize.Default || blockSize > BlockSize.Bytes65536)
				return null;
			return 512 << ((int)blockSize - 1);
		}

		/// <summary>
		/// MAXTRANSFERSIZE in bytes: 65536 for Kb64 up to 4 MB; null for the server's default.
		/// </summary>
		public static int? GetMaxTransferSizeBytes(MaxTransferSize maxTransferSize)
		{
			if (maxTransferSize == MaxTransferSize.Default || maxTransferSize > MaxTransferSize.Mb4)
				return null;
			return 65536 << ((int)maxTransferSize - 1);
		}

		/// <summary>
		/// RESTORE VERIFYONLY of a backup file (WITH CHECKSUM when the backup was made with one).
		/// </summary>
		public static SqlBatch BuildVerifyBatch(string fileName, bool checkSum)
		{
			return new SqlBatch("RESTORE VERIFYONLY FROM DISK = @file" + (checkSum ? " WITH CHECKSUM" : string.Empty), new Dictionary<string, object> { { "@file", fileName } });
		}

		#endregion

		#region RESTORE

		/// <summary>
		/// Restores <paramref name="databaseName"/> from the backup points on the server of
		/// <paramref name="connectionInfo"/> (see <see cref="BuildRestoreBatches"/>).
		/// </summary>
		public static void RestoreDatabase(IDatabaseConnectionInfo connectionInfo, string databaseName, IRestoreOptions restoreOptions, BackupPoint[] backupPoints, CancellationToken cancellationToken)
		{
			Log.Debug("{0}. Begin. DatabaseName: \"{1}\"; Points: \"{2}\".", nameof(RestoreDatabase), databaseName, backupPoints?.Length);

			var batches = BuildRestoreBatches(databaseName, restoreOptions, backupPoints);

			using (var connection = CreateSqlConnection(connectionInfo, "master"))
			{
				connection.OpenAsync(cancellationToken).GetAwaiter().GetResult();
				try
				{
					ExecuteBatches(connection, batches, ConnectionDefs.LocalSqlLongTimeout, cancellationToken);
				}
				catch
				{
					// The database was put in single-user mode for the restore: give it back to
					// everyone before the error goes on.
					if (!IsVerifyOnly(restoreOptions))
					{
						try
						{
							ExecuteBatches(connection, new[] { BuildMultiUserBatch(databaseName) }, ConnectionDefs.LocalSqlShortTimeout, CancellationToken.None);
						}
						catch (Exception e)
						{
							Log.Warn(e, "{0}. Can't set the database to multi-user mode. DatabaseName: \"{1}\".", nameof(RestoreDatabase), databaseName);
						}
					}

					throw;
				}
			}

			Log.Debug("{0}. Return.", nameof(RestoreDatabase));
		}

		private static bool IsVerifyOnly(IRestoreOptions restoreOptions) =>
			(restoreOptions as CommonRestoreOptions)?.LocalSqlServerSettings?.VerifyOnly == true;

		private static string QuoteName(string name) => "[" + name.Replace("]", "]]") + "]";

		private static SqlBatch BuildMultiUserBatch(string databaseName) =>
			new SqlBatch($"IF DB_ID(@database) IS NOT NULL ALTER DATABASE {QuoteName(databaseName)} SET MULTI_USER", new Dictionary<string, object> { { "@database", databaseName } });

		/// <summary>
		/// 0 for a database backup (full or copy), 1 for a differential, 2 for a log; folder and
		/// incremental backups throw.
		/// </summary>
		private static int GetRestoreRank(BackupPoint point)
		{
			switch (point.BackupType?.BackupType)
			{
				case SqlBackupType.Full:
				case SqlBackupType.FullCopy:
					return 0;
				case SqlBackupType.Diff:
					return 1;
				case SqlBackupType.LogTran:
				case SqlBackupType.LogTranCopy:
					return 2;
				default:
					throw new NotSupportedException($"A {point.BackupType?.BackupType} backup can't be restored by SQL Server. File: \"{point.BackupFile?.FullName}\".");
			}
		}

		/// <summary>
		/// The statements of a restore. The points go by time, and at one time database backups
		/// before differentials before logs. Verify-only options check each file
		/// (RESTORE VERIFYONLY) and restore nothing. Otherwise: the database (when it exists) is
		/// put in single-user mode, every point is restored WITH NORECOVERY (the first database
		/// backup WITH REPLACE and the options' MOVE of logical files), the database is recovered
		/// and given back to every user, and checked (DBCC CHECKDB) when the options ask for it.
		/// </summary>
		public static IList<SqlBatch> BuildRestoreBatches(string databaseName, IRestoreOptions restoreOptions, IEnumerable<BackupPoint> backupPoints)
		{
			if (string.IsNullOrEmpty(databaseName))
				throw new ArgumentNullException(nameof(databaseName));

			var points = (backupPoints ?? Enumerable.Empty<BackupPoint>())
			             .Select(p => (point: p, rank: GetRestoreRank(p)))
			             .OrderBy(p => p.point.BackupAt)
			             .ThenBy(p => p.rank)
			             .ToList();
			if (points.Count == 0)
				throw new ArgumentException("No backup to restore.", nameof(backupPoints));

			var settings = (restoreOptions as CommonRestoreOptions)?.LocalSqlServerSettings;
			var result = new List<SqlBatch>();

			if (settings?.VerifyOnly == true)
			{
				result.AddRange(points.Select(p => BuildVerifyBatch(p.point.BackupFile.FullName, false)));
				return result;
			}

			var database = new Dictionary<string, object> { { "@database", databaseName } };
			result.Add(new SqlBatch($"IF DB_ID(@database) IS NOT NULL ALTER DATABASE {QuoteName(databaseName)} SET SINGLE_USER WITH ROLLBACK IMMEDIATE", database));

			for (var i = 0; i < points.Count; i++)
			{
				var (point, rank) = points[i];
				var parameters = new Dictionary<string, object>(database) { { "@file", point.BackupFile.FullName } };
				var with = new List<string>();
				if (i == 0 && rank == 0)
				{
					with.Add("REPLACE");
					var moves = settings?.Files == null
						? new List<(string Name, string Path)>()
						: settings.Files.Where(f => !string.IsNullOrEmpty(f.Name) && !string.IsNullOrEmpty(f.Path)).Select(f => (f.Name, f.Path)).ToList();
					for (var m = 0; m < moves.Count; m++)
					{
						with.Add($"MOVE @logical{m} TO @physical{m}");
						parameters.Add("@logical" + m, moves[m].Name);
						parameters.Add("@physical" + m, moves[m].Path);
					}
				}

				with.Add("NORECOVERY");
				with.Add("STATS = 10");
				result.Add(new SqlBatch($"RESTORE {(rank == 2 ? "LOG" : "DATABASE")} @database FROM DISK = @file WITH {string.Join(", ", with)}", parameters));
			}

			result.Add(new SqlBatch("RESTORE DATABASE @database WITH RECOVERY", database));
			result.Add(BuildMultiUserBatch(databaseName));

			if (settings?.CheckAfterRestore == true)
				result.Add(new SqlBatch("DBCC CHECKDB (@database) WITH NO_INFOMSGS", database));

			return result;
		}

		#endregion

		#region Answers

		/// <summary>
		/// Runs the command and reads each row into a new T: a column goes to the public property of
		/// its name (any case), converted to the property's type; NULL leaves the default; columns
		/// without a property are skipped.
		/// </summary>
		public static IEnumerable<T> SqlQuery<T>(DbCommand command) where T : new()
		{
			using (var reader = command.ExecuteReader())
			{
				foreach (var item in ReadRows<T>(reader))
					yield return item;
			}
		}

		public static IEnumerable<T> ReadRows<T>(IDataReader reader) where T : new()
		{
			var properties = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance)
			                          .Where(p => p.CanWrite)
			                          .ToDictionary(p => p.Name, StringComparer.OrdinalIgnoreCase);
			var columns = Enumerable.Range(0, reader.FieldCount)
			                        .Select(i => (index: i, property: properties.TryGetValue(reader.GetName(i), out var p) ? p : null))
			                        .Where(x => x.property != null)
			                        .ToArray();
			while (reader.Read())
			{
				var item = new T();
				foreach (var (index, property) in columns)
				{
					if (reader.IsDBNull(index))
						continue;
					property.SetValue(item, ConvertValue(reader.GetValue(index), property.PropertyType));
				}

				yield return item;
			}
		}

		private static object ConvertValue(object value, Type type)
		{
			var target = Nullable.GetUnderlyingType(type) ?? type;
			if (target.IsInstanceOfType(value))
				return value;
			if (target.IsEnum)
				return value is string s ? Enum.Parse(target, s, true) : Enum.ToObject(target, value);
			return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
		}

		#endregion
	}
}
