/*
 * Decides whether a requested differential or log backup can follow the existing SQL Server backup
 * chain by reading the database's backup history from msdb. CheckBrokenChain is the entry point;
 * it picks checks by backup type, and those checks compare the name of the newest non-copy-only
 * backup set with BackupMark. A chain is reported broken only when the newest relevant backup
 * lacks the mark and a marked full backup does exist. Every query runs through the connection's
 * DatabaseOperations cast to BaseMsSqlDatabaseOperations.
 */
using Net.Tortevik.DorneDex.Job.Business.Common.Job;
using Net.Tortevik.DorneDex.Provider.Context;
using Tortevik.NET.DorneDex.Job.Sql.Impl;
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;

namespace Tortevik.NET.DorneDex.Job.Sql.Business.BackupBrokenChain
{
	internal static class BackupBrokenChainHelper
	{
		/// <summary>
		/// The product name plus " Backup"; a backup set whose name equals this string counts as
		/// marked in every check below.
		/// </summary>
		internal static string BackupMark => $"{ProductInfo.ProductProvider.ProductInfo.ProductName} Backup";

		/// <summary>
		/// Example: jobName "Nightly" and backupId 42 give "Job Name: Nightly; BackupId: 42".
		/// </summary>
		internal static string GetInternalDbmsBackupDescription( string jobName, long backupId )
		{
			return $"Job Name: {jobName}; BackupId: {backupId}";
		}

		private static bool CheckLastFullBackup( DatabaseBackupInfo backupInfo, string dbName )
		{
			Log.Debug( $"{nameof( CheckLastFullBackup )}. DbName: {dbName}." );

			// Reads the name of the newest non-copy-only full ('D') backup of dbName from msdb.
			string[] res = ( backupInfo.ConnectionInfo.DatabaseOperations as BaseMsSqlDatabaseOperations )
				?.ExecuteQuery<string>( @"
SELECT top 1 [msdb].[dbo].[backupset].[name]
FROM [msdb].[dbo].[backupmediafamily]
INNER JOIN [msdb].[dbo].[backupset] ON [msdb].[dbo].[backupmediafamily].[media_set_id] = [msdb].[dbo].[backupset].[media_set_id]
where [msdb].[dbo].[backupset].[database_name] = @dbname and [msdb].[dbo].[backupset].[is_copy_only] = 0 and  [msdb].[dbo].[backupset].[type] = 'D'
ORDER BY [msdb].[dbo].[backupset].[backup_finish_date] DESC",
					new Dictionary<string, object> { { "dbname", dbName } } ).ToArray();

			// True when no full backup is recorded at all, or when the newest one carries
			// BackupMark.
			bool result = res.Length == 0 || res[ 0 ] == BackupMark;
			Log.Debug( $"{nameof( CheckLastFullBackup )}. Return: {result}." );

			return result;
		}

		private static ( bool isSuccess, SqlBackupType previousBackupType ) CheckLastBackup( DatabaseBackupInfo backupInfo, string dbName )
		{
			Log.Debug( $"{nameof( CheckLastBackup )}. DbName: {dbName}." );

			(bool, SqlBackupType) result;

			// Newest non-copy-only backup of any type; when no row comes back, FirstOrDefault and
			// GetValueOrDefault yield a tuple of two nulls.
			var res = ( ( backupInfo.ConnectionInfo.DatabaseOperations as BaseMsSqlDatabaseOperations )
				?.ExecuteQuery<string, string>( @"
SELECT TOP 1 [msdb].[dbo].[backupset].[name], [msdb].[dbo].[backupset].[type]
FROM [msdb].[dbo].[backupmediafamily]
INNER JOIN [msdb].[dbo].[backupset] ON [msdb].[dbo].[backupmediafamily].[media_set_id] = [msdb].[dbo].[backupset].[media_set_id]
WHERE [msdb].[dbo].[backupset].[database_name] = @dbname and [msdb].[dbo].[backupset].[is_copy_only] = 0
ORDER BY [msdb].[dbo].[backupset].[backup_finish_date] DESC",
		new Dictionary<string, object> { { "dbname", dbName } } )
				.FirstOrDefault() ).GetValueOrDefault();

			// An empty history falls through to the else branch and counts as success with Full as
			// the previous type.
			if( res.Item1 != null || res.Item2 != null )
			{
				SqlBackupType backupValue;

				switch( res.Item2 )
				{
					case "D":
						backupValue = SqlBackupType.Full;
						break;
					case "I":
						backupValue = SqlBackupType.Differential;
						break;
					case "L":
						backupValue = SqlBackupType.Log;
						break;
					default:
						backupValue = SqlBackupType.NotDetect;
						break;
				}

				// Success depends only on the mark, and the detected type is returned either way.
				result = ( res.Item1 == BackupMark, backupValue );
			}
			else
			{
				result = ( true, SqlBackupType.Full );
			}

			Log.Debug( $"{nameof( CheckLastBackup )}. IsSuccess: {result.Item1}. DbName: {result.Item2}. " );

			return result;
		}

		private static bool CheckExistAnyFullByMark( DatabaseBackupInfo backupInfo, string dbName )
		{
			Log.Debug( $"{nameof( CheckExistAnyFullByMark )}. DbName: {dbName}." );

			// False when no marked full backup exists, and also when the operations object is not
			// a BaseMsSqlDatabaseOperations, through the ?? false.
			bool result = ( backupInfo.ConnectionInfo.DatabaseOperations as BaseMsSqlDatabaseOperations )
				?.ExecuteQuery<string>( @"
SELECT TOP 1 [msdb].[dbo].[backupset].[name]
FROM [msdb].[dbo].[backupmediafamily]
INNER JOIN [msdb].[dbo].[backupset] ON [msdb].[dbo].[backupmediafamily].[media_set_id] = [msdb].[dbo].[backupset].[media_set_id]
where [msdb].[dbo].[backupset].[database_name] = @dbname and [msdb].[dbo].[backupset].[is_copy_only] = 0 and [msdb].[dbo].[backupset].[name] = @mark and [msdb].[dbo].[backupset].[type] = 'D'
ORDER BY [msdb].[dbo].[backupset].[backup_finish_date] DESC",
					new Dictionary<string, object> { { "dbname", dbName }, { "mark", BackupMark } } ).Any() ?? false;

			Log.Debug( $"{nameof( CheckExistAnyFullByMark )}. Return: {result}." );

			return result;
		}

		/// <summary>
		/// Returns (isSuccess, previousBackupType), starting from (true, Full); only the
		/// Differential and Log cases can turn it false. Example: a Log request where the newest
		/// backup is an unmarked 'I' and a marked full exists gives (false, Differential).
		/// </summary>
		internal static (bool, SqlBackupType) CheckBrokenChain( DatabaseBackupInfo backupInfo, string dbName, SqlBackupType backupType )
		{
			Log.Debug( $"{nameof( CheckBrokenChain )}. DbName: {dbName}. BackupType: {backupType}." );

			var result = ( true, SqlBackupType.Full );

			switch( backupType )
			{
				case SqlBackupType.NotDetect:
					break;
				case SqlBackupType.Full:
					break;
				case SqlBackupType.Differential:
					// Broken only when the newest full lacks the mark and a marked full exists;
					// with no marked full anywhere, the chain is not reported broken.
					if( !CheckLastFullBackup( backupInfo, dbName ) && CheckExistAnyFullByMark( backupInfo, dbName ) )
					{
						result = ( false, SqlBackupType.Full );
					}

					break;
				case SqlBackupType.Log:
					// For a log, any newer unmarked backup of any type breaks the chain, and its
					// type is passed back to the caller.
					var lastBackup = CheckLastBackup( backupInfo, dbName );
					if( !lastBackup.Item1 && CheckExistAnyFullByMark( backupInfo, dbName ) )
					{
						result = ( false, lastBackup.Item2 );
					}

					break;
				case SqlBackupType.Copy:
					break;
				case SqlBackupType.Incremental:
					break;
				case SqlBackupType.TailLog:
					break;
				default:
					// Values outside the enum throw instead of passing unchecked.
					throw new ArgumentOutOfRangeException( nameof( backupType ), backupType, null );
			}

			Log.Debug( $"{nameof( CheckBrokenChain )}. Return. IsSuccess: \"{result.Item1}\"; PreviousBackupType: \"{result.Item2}\"" );

			return result;
		}

		/// <summary>
		/// The logger is looked up on each access rather than stored.
		/// </summary>
		private static Logger Log => LogManager.GetCurrentClassLogger();
	}
}
