/*
 * Detects whether a scheduled backup of a more important type was missed before a differential,
 * log or incremental backup runs. FindMissedBackup walks the types the current backup depends on.
 * For each type it asks the job trace service for that object's last recorded backup, then asks
 * for the next scheduled run after that time, and it reports the first type whose scheduled run
 * already lies in the past. Each lookup opens a job trace channel from LocalChannels for a single
 * call.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Job.Business.Common.Job;
using Net.Tortevik.DorneDex.Log.Communication;
using Net.Tortevik.DorneDex.Log.Trace;
using Net.Tortevik.DorneDex.Messages.Data.Job;
using Net.Tortevik.DorneDex.Tools.Wcf;
using NLog;

namespace Tortevik.NET.DorneDex.Job.Sql.Business.MissedBackupPlan
{
	internal static class MissedBackupPlanHelper
	{
		/// <summary>
		/// Last recorded backup time of this type for the object, or null when none exists; the
		/// query filters by one object-type byte and one backup-type character.
		/// </summary>
		private static DateTime? GetLastRunBackupTimeUtc( JobId jobId, DbSqlBackupType dbSqlBackupType, string objectName )
		{
			Log.Debug( "{0}. Begin. JobId: \"{1}\"; DbSqlBackupType: \"{2}\"; ObjectName: \"{3}\".",
				nameof( GetLastRunBackupTimeUtc ), jobId, dbSqlBackupType, objectName );

			ObjectBackupResult info = LocalChannels.CreateJobTraceChannelFactory().UsingF(
				f => f.GetLastObjectBackupResults( jobId, new[] { (byte) dbSqlBackupType.ObjectType }, objectName, new[] { dbSqlBackupType.ToChar() }, Array.Empty<int>() )
			).FirstOrDefault();

			DateTime? time = info?.BackupAt;

			Log.Debug( "{0}. Return: \"{1}\".", nameof( GetLastRunBackupTimeUtc ), time );

			return time;
		}

		/// <summary>
		/// First scheduled run of this backup type after afterTime, taken from the job's
		/// next-execution list, or null when the list holds no run of that type.
		/// </summary>
		private static DateTime? GetEstimatedRunBackupTimeUtc( JobId jobId, DbSqlBackupType dbSqlBackupType, DateTime afterTime )
		{
			Log.Debug( "{0}. Begin. JobId: \"{1}\"; DbSqlBackupType: \"{2}\"; AfterTime: \"{3}\".",
				nameof( GetEstimatedRunBackupTimeUtc ), jobId, dbSqlBackupType, afterTime );

			var info =
				LocalChannels.CreateJobTraceChannelFactory().UsingF( f => 
					f.GetNextExecutionList( jobId, afterTime ) );
			DateTime? time = info.Where( p => p.BackupType == dbSqlBackupType.ToChar() ).FirstOrDefault()?.BackupTime;

			Log.Debug( "{0}. Return: \"{1}\".", nameof( GetEstimatedRunBackupTimeUtc ), time );

			return time;
		}

		/// <summary>
		/// Returns true with the missed type and its scheduled UTC time; otherwise it returns false
		/// with a null type and default(DateTime).
		/// </summary>
		internal static bool FindMissedBackup( JobId jobId, DbSqlBackupType сurrentSqlBackupType, string objectName,
			out DbSqlBackupType missedBackupType, out DateTime missedBackupTimeUtc )
		{
			Log.Debug( "{0}. Begin. JobId: \"{1}\"; CurrentSqlBackupType: \"{2}\"; ObjectName: \"{3}\".",
				nameof( FindMissedBackup ), jobId, сurrentSqlBackupType, objectName );

			bool result = false;
			missedBackupType = null;
			missedBackupTimeUtc = default( DateTime );

			IEnumerable<JobBackupType> backupTypesForCheck;

			// Diff depends on Full, while LogTran and Incremental depend on Full and then Diff;
			// any other type has nothing to check and returns false.
			switch( сurrentSqlBackupType.BackupType )
			{
				case SqlBackupType.Diff:
					backupTypesForCheck = new[] { JobBackupType.Full };
					break;
				case SqlBackupType.LogTran:
				case SqlBackupType.Incremental:
					backupTypesForCheck = new[] { JobBackupType.Full, JobBackupType.Diff };
					break;
				default:
					backupTypesForCheck = Enumerable.Empty<JobBackupType>();
					break;
			}

			// Now is captured once so every type is compared against the same moment.
			DateTime backupPlanTimeUtc = DateTime.UtcNow;
			DateTime? moreImportantBackupTime = null;

			if( Log.IsTraceEnabled )
				Log.Trace( "{0}. BackupTypesForCheck: \"{1}\"; UtcNow: \"{2}\".",
					nameof( FindMissedBackup ), string.Join( ", ", backupTypesForCheck ), backupPlanTimeUtc );

			foreach( JobBackupType checkBackupType in backupTypesForCheck )
			{
				var dbSqlBackupType = new DbSqlBackupType( checkBackupType );

				DateTime? lastRunBackupTimeUtc = GetLastRunBackupTimeUtc( jobId, dbSqlBackupType, objectName );
				Log.Trace( "{0}. BackupType: \"{1}\"; LastBackupTime: \"{2}\".",
					nameof( FindMissedBackup ), dbSqlBackupType, lastRunBackupTimeUtc );

				// A type with no recorded run is skipped and leaves moreImportantBackupTime
				// unchanged.
				if( lastRunBackupTimeUtc == null )
					continue;

				// When a more important backup ran later than this type's last run, the search
				// starts from the later time. Example: last full at 10:00 and last diff at 08:00
				// give a checkTime of 10:00 for Diff.
				var checkTime = moreImportantBackupTime != null && moreImportantBackupTime.Value > lastRunBackupTimeUtc.Value
					? moreImportantBackupTime.Value
					: lastRunBackupTimeUtc.Value;

				Log.Trace(
					"{0}. Searching next estimated backup time. BackupType: \"{1}\"; LastBackupTime: \"{2}\"; MoreImportantBackupTime: \"{3}\"; CheckTime: \"{4}\".",
					nameof( FindMissedBackup ), dbSqlBackupType, lastRunBackupTimeUtc, moreImportantBackupTime, checkTime );


				DateTime? estimatedRunBackupTimeUtc = GetEstimatedRunBackupTimeUtc( jobId,
					dbSqlBackupType, checkTime );

				// A scheduled run earlier than now counts as missed; the loop stops at the first
				// such type, so Full is reported ahead of Diff.
				if( estimatedRunBackupTimeUtc != null && estimatedRunBackupTimeUtc < backupPlanTimeUtc )
				{
					result = true;
					missedBackupType = dbSqlBackupType;
					missedBackupTimeUtc = estimatedRunBackupTimeUtc.Value;
					break;
				}

				// This type's last run becomes the starting floor for the next, less important
				// type.
				moreImportantBackupTime = lastRunBackupTimeUtc;
			}

			if( result )
			{
				Log.Debug( "{0}. Return. Result: \"{1}\"; SkippedBackupType: \"{2}\"; SkippedBackupTime: \"{3}\".",
					nameof( FindMissedBackup ), result, missedBackupType, missedBackupTimeUtc );
			}
			else
			{
				Log.Debug( "{0}. Return: \"{1}\".", nameof( FindMissedBackup ), result );
			}

			return result;
		}

		private static Logger Log => LogManager.GetCurrentClassLogger();
	}
}
