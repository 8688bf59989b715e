/*
 * Provides the shared base for database backup handlers: derived classes supply the output file
 * extension and the backup extensions, while this class builds file names, chooses databases and
 * runs each backup. BackupDatabase names the file through GetBackupName, which cleans the database
 * name with GetValidFileName, and registers the path for temporary file cleanup. It then runs the
 * connection's backup on a worker task, checks the run every 500 ms and cancels the task once a
 * close code appears. When verification is on, a file that fails the check is deleted.
 * GetDatabasesForBackup returns either the configured list or the server's non-system databases
 * plus configured system ones, minus exclusion patterns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using JetBrains.Annotations;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Job.Business.Base;
using Net.Tortevik.DorneDex.Job.Business.Common.Cleanup.CleanupTemporyLocalFile;
using Net.Tortevik.DorneDex.Job.Business.Common.Job;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Net.Tortevik.DorneDex.Job.Core.Ext;
using Net.Tortevik.DorneDex.Log.Routines;
using NLog;

namespace Net.Tortevik.DorneDex.Job.Business.Common
{
	public abstract class BaseDatabaseHandler : IDatabaseHandler
	{
		public IJob Job { get; }

		protected abstract string GetOutputFileExt();

		public abstract IEnumerable<string> GetBackupExtensions();

		protected BaseDatabaseHandler(IJob job)
		{
			// Every method reads Job.JobInfo, so a job is required from construction on.
			Job = job ?? throw new ArgumentNullException(nameof(job));
		}

		#region IDatabaseHandler Members

		public virtual (IDbBackupType backupType, ObjectBackupAction action) EvaluateBackupType(JobId jobId,
			IJobInfo jobInfo, IJobRunInfo jobRunInfo, string objectName, IDbBackupType jobBackupType,
			IScheduleInfo scheduleInfo = null, DateTime? jobLastBackupAt = null)
		{
			// Default decision keeps the job's backup type and backs the object up; derived
			// handlers override this for per-object choices.
			return (jobBackupType, ObjectBackupAction.Backup);
		}

		public virtual Tuple<IDbBackupType, IDbBackupType> EvaluateBackupType(JobId jobId, RunMode runMode,
			IDbBackupType backupType)
		{
			// Both items of the tuple are the incoming type unchanged.
			return new Tuple<IDbBackupType, IDbBackupType>(backupType, backupType);
		}

		public virtual ObjectBackupAction CanBackup(IDatabaseConnectionInfo databaseConnection,
			IDbBackupType backupType, string database, out Exception exception)
		{
			exception = null;

			return ObjectBackupAction.Backup;
		}

		/// <summary>
		/// Not virtual: it always accepts the list and reports no exception.
		/// </summary>
		public bool CanBackupDatabases(string[] dbList, IJobInfo jobInfo, IJobRunInfo jobRunInfo,
			out Exception exception)
		{
			exception = null;
			return true;
		}

		public virtual DatabaseBackupMediaInfo BackupDatabase(string path, string databaseName,
			IJobRunInfo runInfo,
			IDbBackupType backupType,
			DateTime backupTime)
		{
			Log.Debug(nameof(BackupDatabase)
				+ ". Begin. Path: \"{0}\"; DatabaseName: \"{1}\"; BackupType: \"{2}\"; BackupTime: \"{3}\".",
				path, databaseName, backupType, backupTime);

			var connectionInfo = Job.JobInfo.DatabaseBackupInfo.ConnectionInfo;

			var outputFileName = Path.Combine(path, GetBackupName(databaseName, backupTime, backupType));
			// The path is recorded under the job id and the run's local backup id before anything
			// is written, so the cleanup of temporary local files can find a partly written file.
			CleanupTemporaryLocalFilesHelper.TraceTemporaryObject(Job.JobInfo.Id, runInfo.BackupIdLocal.Value,
				LocalBackupFileType.BackupFile, outputFileName);

			Exception taskException = null;

			using (var cts = new CancellationTokenSource())
			{
				// Exceptions are caught inside the task and stored in taskException, so the task
				// itself never faults and the error is rethrown below on the calling thread.
				var task = Task.Factory.StartNew(() =>
				{
					try
					{
						return connectionInfo.DatabaseOperations.BackupDatabase(Job.JobInfo, databaseName,
							outputFileName, (Net.Tortevik.DorneDex.Log.Backup.ObjectType)backupType.ObjectType, cts.Token);
					}
					catch (Exception e)
					{
						taskException = e;
						return null;
					}
				});

				// Waits until the backup finishes. When ProcessCloseCode is set, the token is
				// cancelled on this and every later pass, but the loop still waits for the task,
				// so the stop only takes effect once the backup operation honours the token.
				while (!task.IsCompleted)
				{
					Thread.Sleep(500);

					if (runInfo.ProcessCloseCode != null)
					{
						cts.Cancel();
					}
				}

				if (taskException != null)
				{
					throw taskException;
				}

				// Reached only when no exception was captured, so this is the backup operation's
				// own return value.
				var info = task.Result;

				if (Job.JobInfo.DatabaseBackupInfo.BackupOptions.VerifyBackupFile)
				{
					runInfo.Logger.LogInfo("Sql_VerifyDatabase1", "Database", databaseName);
					try
					{
						// Verification runs only when the result carries a backup path; otherwise
						// it is skipped without a message.
						if (info.BackupPath != null)
						{
							using (var cts2 = runInfo.CreateCancelationTokenSource())
							{
								// Each line in allOut is logged as a warning. Any line in errOut
								// turns into one exception with its lines joined by commas.
								connectionInfo.DatabaseOperations.VerifyBackupFile(info.BackupPath, out var allOut,
									out var errOut, Job.JobInfo.DatabaseBackupInfo.BackupOptions, cts2.Token);
								foreach (var warning in allOut)
								{
									runInfo.Logger.LogWarning("Sql_VerifyDatabaseWarning1", "Error", warning);
								}

								if (errOut.Any())
								{
									throw new InvalidOperationException(string.Join(",", errOut));
								}
							}
						}
					}
					catch (Exception ex)
					{
						// Every verification failure, including the one thrown above, deletes the
						// produced file before rethrowing, so an unverified backup is not kept.
						Log.Error(ex,
							nameof(BackupDatabase) + ". Backup file verification failed.");
						connectionInfo.DatabaseOperations.DeleteBackupFile(info);
						throw;
					}
				}

				Log.Debug("{0}. Return: \"{1}\".", nameof(BackupDatabase), info);

				return info;
			}
		}

		[NotNull]
		public string GetBackupName(string databaseName, DateTime backupTime, IDbBackupType backupType)
		{
			// Name is the cleaned database name, the job's suffix for the backup time, the suffix
			// for the backup kind and the derived extension, in that order; for example "Sales.db"
			// begins as "Sales_db".
			var fileName = GetValidFileName(databaseName)
				+ Job.JobInfo.GetFileSuffix(backupTime)
				+ JobHelper.GetBackupSuffix(backupType.BackupType)
				+ GetOutputFileExt();
			return fileName;
		}

		public virtual string[] GetDatabasesForBackup()
		{
			Log.Debug(nameof(GetDatabasesForBackup));

			// Logs the result or the error, and rethrows any error unchanged.
			string[] GuardLog(Func<string[]> func)
			{
				try
				{
					var result = func();

					Log.Debug("{0}. Return", nameof(GetDatabasesForBackup));

					return result;
				}
				catch (Exception ex)
				{
					Log.Error(ex, nameof(GetDatabasesForBackup));
					throw;
				}
			}

			return GuardLog(() =>
			{
				var dbInfo = Job.JobInfo.DatabaseBackupInfo;
				if (dbInfo.AllNonSystemDatabases)
				{
					var connectionInfo = dbInfo.ConnectionInfo;

					var databasesForBackup = GetDatabases(false);

					var systemDataBases = connectionInfo.DatabaseOperations.GetSystemDatabases();

					// GetDatabases(false) has already dropped system databases, so this adds back
					// the system databases that are named explicitly in the configuration. Union
					// then removes duplicates.
					var customDatabases =
						dbInfo.Databases.Where(s => systemDataBases.Contains(s));

					var result = databasesForBackup.Union(customDatabases);

					// Exclusion entries are trimmed and blank ones dropped. Each remaining entry
					// is a regular expression that may match anywhere in the name, so "test" also
					// excludes "mytest_db" unless the pattern is anchored.
					var excludeDatabases = dbInfo.ExcludeDatabases.Select(x => x?.Trim())
						.Where(x => !string.IsNullOrEmpty(x)).ToArray();
					if (excludeDatabases.Any())
					{
						result = result.Where(x => !excludeDatabases.Any(x1 => Regex.IsMatch(x, x1)));
					}

					return result.ToArray();
				}

				// Without the all-databases option, the configured names are returned as they are,
				// without asking the server.
				return dbInfo.Databases.ToArray();
			});
		}

		public virtual string[] GetDatabases(bool showSystemDatabases)
		{
			var connectionInfo = Job.JobInfo.DatabaseBackupInfo.ConnectionInfo;
			var systemDataBase = connectionInfo.DatabaseOperations.GetSystemDatabases();
			var allDatabases = connectionInfo.DatabaseOperations.GetDatabases();
			var result = showSystemDatabases ? allDatabases : allDatabases.Where(s => !systemDataBase.Contains(s));
			return result.ToArray();
		}

		/// <summary>
		/// Turns dots, commas and every invalid file-name character into underscores. With
		/// leaveExtension, only the last extension survives: "my.db.bak" becomes "my_db.bak". A
		/// name that is only an extension, such as ".bak", keeps its dot.
		/// </summary>
		public virtual string GetValidFileName(string databaseName, bool leaveExtension = false)
		{
			var invalidNames = Path.GetInvalidFileNameChars();

			string name;
			if (leaveExtension)
			{
				var ext = Path.GetExtension(databaseName);
				if (string.IsNullOrEmpty(ext))
				{
					name = databaseName
						.Replace(".", "_")
						.Replace(",", "_");
				}
				else
				{
					name = Path.ChangeExtension(databaseName, null);
					if (string.IsNullOrEmpty(name))
					{
						name = ext.Replace(",", "_");
					}
					else
					{
						name = name
							.Replace(".", "_")
							.Replace(",", "_");
						name = Path.ChangeExtension(name, ext);
					}
				}
			}
			else
			{
				name = databaseName
					.Replace(".", "_")
					.Replace(",", "_");
			}

			return invalidNames.Aggregate(name,
				(current, ch) => current.Replace(ch.ToString(System.Globalization.CultureInfo.InvariantCulture), "_"));
		}

		/// <summary>
		/// Not virtual and does nothing.
		/// </summary>
		public void NotifyBeforeBackup(IJobInfo jobInfo, IJobRunInfo jobRunInfo) { }

		/// <summary>
		/// Internal entry point that forwards to the protected hook; by default the hook does
		/// nothing.
		/// </summary>
		internal void AfterBackupDatabases(IJobInfo jobInfo, IJobRunInfo runInfo) =>
			DoAfterBackupDatabases(jobInfo, runInfo);

		protected virtual void DoAfterBackupDatabases(IJobInfo jobInfo, IJobRunInfo runInfo) { }

		#endregion

		static Logger Log => LogManager.GetCurrentClassLogger();
	}
}
