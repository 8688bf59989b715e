/*
 * Extension helpers over DatabaseBackupMediaInfo that list its backup files, tell whether its
 * BackupPath names a directory, and measure its size on disk. GetSize resolves BackupPath to a
 * file or directory inside TaskTools.TryWithSystemImpersonalization, logs its input and result,
 * and reports -1 when the path is missing or any exception occurs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using NLog;
using Net.Tortevik.DorneDex.Job.Business.Base;
using Net.Tortevik.DorneDex.Log.Trace;
using Net.Tortevik.DorneDex.Tools.OS;
using Net.Tortevik.DorneDex.Tools.Task;

namespace Net.Tortevik.DorneDex.Job.Core.Ext
{
    public static class DatabaseBackupMediaInfoExt
	{
		public static IEnumerable<string> EnumerateBackupFiles( this DatabaseBackupMediaInfo databaseBackupMediaInfo )
		{
			// BackupPath takes precedence: when it is set, BackupFiles is ignored and exactly one
			// path is yielded; when both are null the sequence is empty.
			if( databaseBackupMediaInfo.BackupPath != null )
			{
				yield return databaseBackupMediaInfo.BackupPath;
			}
			else if( databaseBackupMediaInfo.BackupFiles != null )
			{
				foreach( var fileName in databaseBackupMediaInfo.BackupFiles )
					yield return fileName;
			}
		}

		public static bool IsFolder( this DatabaseBackupMediaInfo mediaInfo )
		{
			// False both for an existing file and for a path where nothing exists.
			return !File.Exists( mediaInfo.BackupPath ) && Directory.Exists( mediaInfo.BackupPath );
		}

		public static long GetSize( this DatabaseBackupMediaInfo databaseBackupMediaInfo )
		{
			const string methodName = nameof( GetSize );

			Log.Debug( "{0}. Begin. DatabaseBackupMediaInfo: \"{1}\".", methodName, databaseBackupMediaInfo );

			long result;

			try
			{
				var path = databaseBackupMediaInfo.BackupPath;

				result = TaskTools.TryWithSystemImpersonalization<long?>( () => {
						var fsi = File.Exists( path )
							? (FileSystemInfo)new FileInfo( path )
							: ( Directory.Exists( path ) ? new DirectoryInfo( path ) : null );
						switch( fsi )
						{
							case FileInfo fi:
								return fi.Length;

							case DirectoryInfo di:
								return di.GetDirectorySize();

							default:
								// Neither a file nor a directory: the null result becomes -1
								// through GetValueOrDefault below.
								return null;
						}
					}, x => x == null )
					.GetValueOrDefault( -1 );
			}
			catch( Exception ex )
			{
				Log.Error( ex, methodName );

				result = -1;
			}

			Log.Debug( "{0}. Return: \"{1}\".", methodName, result );

			return result;
		}

		/// <summary>
		/// The logger is looked up again on each access rather than kept in a field.
		/// </summary>
		private static Logger Log => LogManager.GetCurrentClassLogger();
	}
}
