using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using NLog;
using Net.Tortevik.DorneDex.Job.Business.Base;
using Net.Tortevik.DorneDex.Job.Business.Common;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Net.Tortevik.DorneDex.Job.Business.Interface.Restore;
using Net.Tortevik.DorneDex.Log.Backup;
using Tortevik.NET.DorneDex.Job.PhpMySql.Handlers;
using Tortevik.NET.DorneDex.Job.PhpMySql.Scraping.Export;

namespace Tortevik.NET.DorneDex.Job.PhpMySql.Impl.Operations
{
	/// <summary>
	/// The database operations of a phpMyAdmin connection: each goes through the handler of the
	/// panel's version (PmaHandlerFactory logs in and picks it). Backups are the panel's SQL export;
	/// restores upload the dump, zipped, to the panel's import page.
	/// </summary>
	public class PhpMySqlDatabaseOperation : BaseDatabaseOperations
	{
		private static readonly string[] SystemDatabases = { "information_schema", "mysql", "performance_schema", "sys" };

		public PhpMySqlDatabaseOperation(PhpMyAdminConnectionInfo connectionInfo)
			: base(connectionInfo)
		{
			Connection = connectionInfo;
		}

		public PhpMyAdminConnectionInfo Connection { get; }

		private IPmaHandler GetHandler()
		{
			// Each call asks the factory afresh. A null answer becomes an
			// InvalidOperationException naming the endpoint.
			return PmaHandlerFactory.GetInstance(Connection.MyAdminEndPoint, Connection.Login, Connection.Password, Connection.MySqlInstanceName)
				?? throw new InvalidOperationException("No phpMyAdmin handler for \"" + Connection.MyAdminEndPoint + "\".");
		}

		/// <summary>
		/// Hands out a copy, so callers cannot change the shared list.
		/// </summary>
		public override string[] GetSystemDatabases() => SystemDatabases.ToArray();

		public override string[] GetDatabases() => GetHandler().GetDatabases(CancellationToken.None);

		public override XElement GetVersionInfo() => GetHandler().GetLongVersion(CancellationToken.None);

		/// <summary>
		/// An empty string when the panel gives no short version.
		/// </summary>
		protected override string DoGetShortVersionInfo() => GetHandler().GetShortVersion(CancellationToken.None)?.ToString() ?? string.Empty;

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
			// Listing the databases is the test: it needs both a working login and an answer from
			// the panel.
			GetHandler().GetDatabases(CancellationToken.None);
		}

		public override void ExecuteScript(string script, Dictionary<string, object> preDefinedVariables, CancellationToken cancellationToken, EventHandler<(bool isError, string message)> onReciveMessage = null, TimeSpan? timeout = null)
		{
			GetHandler().ExecuteScript(script, cancellationToken);
		}

		protected override IEnumerable<object[]> ExecuteParametersQuery(string script, Dictionary<string, object> preDefinedVariables, Type[] cols)
		{
			throw new NotSupportedException("phpMyAdmin runs scripts but gives back no result rows.");
		}

		protected override DatabaseBackupMediaInfo DoBackupDatabase(IJobInfo jobInfo, string databaseName, string outFileName, ObjectType objectType, CancellationToken cancellationToken)
		{
			// Options of another type, or none at all, fall back to the defaults of a new
			// PhpMyAdminBackupOptions.
			var options = jobInfo?.DatabaseBackupInfo?.BackupOptions as PhpMyAdminBackupOptions ?? new PhpMyAdminBackupOptions();
			try
			{
				GetHandler().ExportBackup(databaseName, new ExportOption(outFileName, Compression.None), options, cancellationToken);
				// A finished export whose file cannot be read back as backup media still counts as
				// a failure.
				if (!GetBackupMedia(new RequestBackupMediaInfo { Path = outFileName, DatabaseName = databaseName }, null, out var backup))
				{
					throw new InvalidOperationException("Backup media not found: \"" + outFileName + "\".");
				}

				return backup;
			}
			catch
			{
				// On any failure, including missing media, the partial file is deleted and the
				// first exception rethrown. A failed delete is only logged.
				try
				{
					File.Delete(outFileName);
				}
				catch (Exception e)
				{
					Log.Warn(e, "{0}. Can't delete backup file. File: \"{1}\".", nameof(DoBackupDatabase), outFileName);
				}

				throw;
			}
		}

		public override void RestoreDatabase(string dbName, Dictionary<FileInfo, ObjectType> restorePoint, IRestoreOptions restoreOptions, CancellationToken cancellationToken)
		{
			var handler = GetHandler();
			foreach (var file in restorePoint.Keys)
			{
				// Cancellation is checked before each file, not during an upload.
				cancellationToken.ThrowIfCancellationRequested();
				// The panel's import takes the SQL file as it is. (RestoreHelper.PrepareRestore, which
				// renames the database in the dump and zips it, waits on the archive API it names.)
				handler.UploadZip(file, cancellationToken);
			}
		}

		public override void RestoreDatabase(string targetDatabaseName, IEnumerable<IRestorePointInfo> backups, IRestoreOptions restoreOptions, CancellationToken cancellationToken)
		{
			var points = new Dictionary<FileInfo, ObjectType>();
			// Added oldest first by BackupAt. A file listed twice keeps a single entry, with the
			// later object type.
			foreach (var backup in backups.OrderBy(b => b.BackupAt))
			{
				points[backup.BackupFile] = backup.ObjectType;
			}

			RestoreDatabase(targetDatabaseName, points, restoreOptions, cancellationToken);
		}

		public override void VerifyBackupFile(string pathToBackup, out string[] warningList, out string[] errorList, IDatabaseBackupOptions databaseBackupOptions, CancellationToken cancellationToken)
		{
			warningList = new string[0];
			var file = new FileInfo(pathToBackup);
			// Checks only that the file exists and is not empty; the dump's content is not read.
			errorList = !file.Exists
				? new[] { "Backup file not found: \"" + pathToBackup + "\"." }
				: file.Length == 0 ? new[] { "Backup file is empty: \"" + pathToBackup + "\"." } : new string[0];
		}

		/// <summary>No local tool: the panel does the dump.</summary>
		public override (string, string) GetBackupToolsInfo() => (null, null);

		public override void RenameDb(string oldName, string newName)
		{
			throw new NotSupportedException("MySQL has no statement to rename a database.");
		}

		public override void DeleteDb(string dbname)
		{
			// Backticks in the name are doubled: a`b becomes `a``b`.
			GetHandler().ExecuteScript("DROP DATABASE `" + dbname.Replace("`", "``") + "`;", CancellationToken.None);
		}

		private static Logger Log => LogManager.GetCurrentClassLogger();
	}
}
