using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Threading;
using Net.Tortevik.DorneDex.Job.Business.Base;
using Net.Tortevik.DorneDex.Job.Business.Common.Job;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Net.Tortevik.DorneDex.Log.Backup;
using NLog;
using Tortevik.NET.DorneDex.Job.Sql.Business;
using Tortevik.NET.DorneDex.Job.Sql.Business.BackupBrokenChain;

namespace Tortevik.NET.DorneDex.Job.Sql.Impl.Operations
{
	/// <summary>
	/// A SQL Server the agent backs up natively: the server itself writes each backup file
	/// (BACKUP DATABASE/LOG ... TO DISK, see SqlServerHelper.BuildBackupBatch), verifies it
	/// (RESTORE VERIFYONLY) and restores it.
	/// </summary>
	public class LocalDatabaseOperations : BaseMsSqlDatabaseOperations
	{
		public LocalDatabaseOperations(IDatabaseConnectionInfo databaseConnectionInfo) : base(databaseConnectionInfo)
		{
		}

		private static Logger Log => LogManager.GetCurrentClassLogger();

		protected override DatabaseBackupMediaInfo DoBackupDatabase(IJobInfo jobInfo, string databaseName, string outFileName, ObjectType objectType, CancellationToken cancellationToken)
		{
			// With no job, or options of another type, the default options apply.
			var options = jobInfo?.DatabaseBackupInfo?.BackupOptions as DatabaseBackupOptions ?? new DatabaseBackupOptions();
			var backupType = new DbSqlBackupType((byte)objectType, false).BackupType;
			var batch = SqlServerHelper.BuildBackupBatch(databaseName, outFileName, backupType, options, BackupBrokenChainHelper.BackupMark, $"Job Name: {jobInfo?.Name}");

			Log.Debug("{0}. Database: \"{1}\"; File: \"{2}\"; Statement: \"{3}\".", nameof(DoBackupDatabase), databaseName, outFileName, batch.Text);
			// The connection opens on master, because the target database is named in the
			// statement and not in the connection.
			using (var connection = SqlServerHelper.CreateSqlConnection(DatabaseConnectionInfo, "master"))
			{
				// Opening goes through OpenAsync so the token can also cancel the open; the call
				// still blocks.
				connection.OpenAsync(cancellationToken).GetAwaiter().GetResult();
				SqlServerHelper.ExecuteBatches(connection, new[] { batch }, ConnectionDefs.LocalSqlLongTimeout, cancellationToken);
			}

			return new SqlDatabaseBackupMediaInfo(new DbSqlServerType(DatabaseConnectionInfo.ServerType), databaseName, outFileName, true, null, null, null);
		}

		/// <summary>
		/// RESTORE VERIFYONLY of the file: the server's messages are the warnings, its errors the errors.
		/// </summary>
		public override void VerifyBackupFile(string pathToBackup, out string[] warningList, out string[] errorList, IDatabaseBackupOptions databaseBackupOptions, CancellationToken cancellationToken)
		{
			var warnings = new List<string>();
			var errors = new List<string>();
			var batch = SqlServerHelper.BuildVerifyBatch(pathToBackup, (databaseBackupOptions as DatabaseBackupOptions)?.EnableCheckSum == true);
			try
			{
				using (var connection = SqlServerHelper.CreateSqlConnection(DatabaseConnectionInfo, "master"))
				{
					// Class 0 (plain information) is dropped. Messages of class 1 to 10 reach
					// InfoMessage and count as warnings.
					connection.InfoMessage += (sender, e) => warnings.AddRange(e.Errors.Cast<SqlError>().Where(x => x.Class > 0).Select(x => x.Message));
					connection.OpenAsync(cancellationToken).GetAwaiter().GetResult();
					SqlServerHelper.ExecuteBatches(connection, new[] { batch }, ConnectionDefs.LocalSqlLongTimeout, cancellationToken);
				}
			}
			catch (SqlException e)
			{
				errors.AddRange(e.Errors.Cast<SqlError>().Select(x => x.Message));
			}

			warningList = warnings.ToArray();
			errorList = errors.ToArray();
		}

		protected override void DoTestConnection()
		{
			// Unlike backup and verify, this opens the connection's own default database, not
			// master.
			using (var connection = SqlServerHelper.CreateSqlConnection(DatabaseConnectionInfo))
			{
				connection.Open();
			}
		}
	}
}
