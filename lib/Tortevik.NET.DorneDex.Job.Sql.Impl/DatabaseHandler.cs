using System;
using System.Collections.Generic;
using System.Linq;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Job.Business.Common;
using Net.Tortevik.DorneDex.Job.Business.Common.Job;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using NLog;
using Tortevik.NET.DorneDex.Job.Sql.Business.BackupBrokenChain;
using Tortevik.SqlServerMeta.ServerFeature;
using ChainBackupType = Tortevik.NET.DorneDex.Job.Sql.Business.BackupBrokenChain.SqlBackupType;
using SqlBackupType = Net.Tortevik.DorneDex.Job.Business.Common.Job.SqlBackupType;

namespace Tortevik.NET.DorneDex.Job.Sql.Impl
{
	/// <summary>
	/// Backs up a SQL job's databases (the base runs each through the connection's operations:
	/// native BACKUP to ".bak" files, or scripts to ".sql" files for a remote server). Before a
	/// backup it asks the job's conditions (state, recovery model) whether the database is backed
	/// up, and before a differential or log backup it checks that no other tool broke the server's
	/// backup chain, and then does what the job's options say.
	/// </summary>
	public class DatabaseHandler : BaseDatabaseHandler
	{
		public DatabaseHandler(IJob job)
			: base(job)
		{
		}

		private static Logger Log => LogManager.GetCurrentClassLogger();

		protected override string GetOutputFileExt()
		{
			return Job.JobInfo.DatabaseBackupInfo.ConnectionInfo is RemoteDatabaseConnectionInfo ? ".sql" : ".bak";
		}

		public override IEnumerable<string> GetBackupExtensions()
		{
			return new MSSqlServerFeatures().GetBackupFileExtensions().Union(new RemoteMSSqlServerFeatures().GetBackupFileExtensions()).ToArray();
		}

		public override (IDbBackupType backupType, ObjectBackupAction action) EvaluateBackupType(JobId jobId, IJobInfo jobInfo, IJobRunInfo jobRunInfo, string objectName, IDbBackupType jobBackupType, IScheduleInfo scheduleInfo = null, DateTime? jobLastBackupAt = null)
		{
			var result = base.EvaluateBackupType(jobId, jobInfo, jobRunInfo, objectName, jobBackupType, scheduleInfo, jobLastBackupAt);
			var conditionsAction = CanBackup(jobInfo.DatabaseBackupInfo.ConnectionInfo, result.backupType, objectName, out _);
			if (conditionsAction != ObjectBackupAction.Backup)
				return (result.backupType, conditionsAction);

			var backupInfo = jobInfo.DatabaseBackupInfo as DatabaseBackupInfo;
			var options = backupInfo?.BackupOptions as DatabaseBackupOptions;
			var chainType = ToChainBackupType((result.backupType as DbSqlBackupType)?.BackupType ?? SqlBackupType.None);
			if (options == null || options.CopyOnly == true || chainType == ChainBackupType.NotDetect || !(backupInfo.ConnectionInfo is DatabaseConnectionInfo))
				return result;

			var (isSuccess, previousBackupType) = BackupBrokenChainHelper.CheckBrokenChain(backupInfo, objectName, chainType);
			if (isSuccess)
				return result;

			Log.Warn("{0}. The backup chain is broken by another tool. Database: \"{1}\"; PreviousBackupType: \"{2}\"; Behavior: \"{3}\".", nameof(EvaluateBackupType), objectName, previousBackupType, options.BrokenChainBehavior);
			return ChooseOnBrokenChain(options.BrokenChainBehavior, result.backupType);
		}

		/// <summary>
		/// The job's backup conditions decide (the database's state and recovery model).
		/// </summary>
		public override ObjectBackupAction CanBackup(IDatabaseConnectionInfo databaseConnection, IDbBackupType backupType, string database, out Exception exception)
		{
			var conditions = Job.JobInfo.DatabaseBackupInfo.DatabaseBackupConditions;
			return conditions == null
				? base.CanBackup(databaseConnection, backupType, database, out exception)
				: conditions.CanBackup(databaseConnection, backupType, database, out exception);
		}

		/// <summary>
		/// What a job does when another tool broke the chain before a differential or log backup:
		/// a full backup instead (MakeFull), the backup with a warning (Warning), or none (Error).
		/// </summary>
		public static (IDbBackupType backupType, ObjectBackupAction action) ChooseOnBrokenChain(BrokenChainBehavior behavior, IDbBackupType backupType)
		{
			switch (behavior)
			{
				case BrokenChainBehavior.MakeFull:
					return (new DbSqlBackupType(SqlBackupType.Full), ObjectBackupAction.Backup);
				case BrokenChainBehavior.Error:
					return (backupType, ObjectBackupAction.SkipError);
				default:
					return (backupType, ObjectBackupAction.BackupSilentWarning);
			}
		}

		/// <summary>The chain check only looks at differential and log backups that are not copy-only.</summary>
		public static ChainBackupType ToChainBackupType(SqlBackupType backupType)
		{
			switch (backupType)
			{
				case SqlBackupType.Full: return ChainBackupType.Full;
				case SqlBackupType.Diff: return ChainBackupType.Differential;
				case SqlBackupType.LogTran: return ChainBackupType.Log;
				default: return ChainBackupType.NotDetect;
			}
		}
	}
}
