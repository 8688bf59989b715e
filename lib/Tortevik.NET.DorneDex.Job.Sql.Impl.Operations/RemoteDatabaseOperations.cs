using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Net.Tortevik.DorneDex.Job.Business.Base;
using Net.Tortevik.DorneDex.Job.Business.Common.Job;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Net.Tortevik.DorneDex.Log.Backup;
using Net.Tortevik.DorneDex.Log.Core;
using Tortevik.NET.DorneDex.Job.Sql.Business.Scripting;
using ScriptingBackupOptions = Tortevik.NET.DorneDex.Job.Sql.Impl.Scripting.ScriptingBackupOption;

namespace Tortevik.NET.DorneDex.Job.Sql.Impl.Operations
{
	/// <summary>
	/// A SQL Server the agent reaches only as a client (remote): each backup is a T-SQL script
	/// of the database written by SMO (SqlServerScripter), optionally from a database snapshot.
	/// </summary>
	public class RemoteDatabaseOperations : BaseMsSqlDatabaseOperations
	{
		private const string CreateSnapshotScript = @"DECLARE @files NVARCHAR(MAX) = STUFF((SELECT N', (NAME = ' + QUOTENAME([name]) + N', FILENAME = N''' + REPLACE([physical_name] + N'.' + @snapshot + N'.ss', N'''', N'''''') + N''')'
FROM [sys].[master_files] WHERE [database_id] = DB_ID(@database) AND [type] = 0 FOR XML PATH(''), TYPE).value('.', 'NVARCHAR(MAX)'), 1, 2, N'');
DECLARE @sql NVARCHAR(MAX) = N'CREATE DATABASE ' + QUOTENAME(@snapshot) + N' ON ' + @files + N' AS SNAPSHOT OF ' + QUOTENAME(@database);
EXEC sp_executesql @sql;";

		private const string DropDatabaseScript = @"IF DB_ID(@database) IS NOT NULL
BEGIN
	DECLARE @sql NVARCHAR(MAX) = N'DROP DATABASE ' + QUOTENAME(@database);
	EXEC sp_executesql @sql;
END";

		public RemoteDatabaseOperations(IDatabaseConnectionInfo databaseConnectionInfo) : base(databaseConnectionInfo)
		{
		}

		protected override DatabaseBackupMediaInfo DoBackupDatabase(IJobInfo jobInfo, string databaseName, string outFileName, ObjectType objectType, CancellationToken cancellationToken)
		{
			var options = jobInfo?.DatabaseBackupInfo?.BackupOptions as ScriptingBackupOptions;
			var runInfo = new JobRunInfo(RunMode.Manually, new DbSqlBackupType(SqlBackupType.Full), new[] { databaseName }, true, false, null, null);
			// Azure SQL and Amazon RDS jobs can have the database read-only while it is scripted.
			var makeReadonly = (options as AzureBackupOptions)?.MakeReadonly == true || (options as AmazonRdsBackupOptions)?.MakeReadonly == true;
			using (cancellationToken.Register(() => runInfo.Cancel(ProcessCloseCode.ProcessCancel)))
			{
				if (makeReadonly)
					SetReadOnlyMode(databaseName, cancellationToken);
				try
				{
					SqlServerScripter.ScriptDatabase((RemoteDatabaseConnectionInfo)DatabaseConnectionInfo, databaseName, outFileName, runInfo, options);
				}
				finally
				{
					if (makeReadonly)
						SetReadWriteMode(databaseName, CancellationToken.None);
				}
			}

			return new SqlDatabaseBackupMediaInfo(new DbSqlServerType(DatabaseConnectionInfo.ServerType), databaseName, outFileName, true, null, null, null);
		}

		/// <summary>
		/// A script can't be checked by the server: the file must be there and hold something.
		/// </summary>
		public override void VerifyBackupFile(string pathToBackup, out string[] warningList, out string[] errorList, IDatabaseBackupOptions databaseBackupOptions, CancellationToken cancellationToken)
		{
			var file = new FileInfo(pathToBackup);
			warningList = new string[0];
			errorList = !file.Exists
				? new[] { $"The backup file \"{pathToBackup}\" does not exist." }
				: file.Length == 0 ? new[] { $"The backup file \"{pathToBackup}\" is empty." } : new string[0];
		}

		protected override void DoTestConnection()
		{
			SqlServerScripter.TestConnection((RemoteDatabaseConnectionInfo)DatabaseConnectionInfo);
		}

		/// <summary>
		/// A snapshot of the database (one sparse file beside each data file); returns its name.
		/// </summary>
		protected override string DoCreateSnapshot(string databaseName, string snapshotName, CancellationToken cancellationToken)
		{
			ExecuteScript(CreateSnapshotScript, new Dictionary<string, object> { { "@database", databaseName }, { "@snapshot", snapshotName } }, cancellationToken);
			return snapshotName;
		}

		/// <summary>Drops the database (a snapshot) when it exists.</summary>
		public void DropDatabase(string databaseName, CancellationToken cancellationToken)
		{
			ExecuteScript(DropDatabaseScript, new Dictionary<string, object> { { "@database", databaseName } }, cancellationToken);
		}
	}
}
