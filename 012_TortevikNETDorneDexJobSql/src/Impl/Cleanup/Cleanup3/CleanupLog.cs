/*
 * Provides two lookups used during cleanup. One fetches the list of backups to clean from the
 * backup log service over WCF. The other resolves a recorded backup file to its file at the
 * destination. In both, any failure is logged and rethrown wrapped in CleanupFileException, so
 * callers can catch a single exception type.
 */
using System;
using System.ServiceModel;

using NLog;

using Net.Tortevik.DorneDex.Log;
using Net.Tortevik.DorneDex.Log.Backup;
using Net.Tortevik.DorneDex.Log.Communication;
using Net.Tortevik.DorneDex.Log.Trace;
using Net.Tortevik.DorneDex.Destination.Core;
using Tortevik.NET.DorneDex.Job.Sql.Impl.Cleanup.Selectors;
using Tortevik.NET.DorneDex.Job.Sql.Impl.Cleanup.Selectors.Ext;

namespace Tortevik.NET.DorneDex.Job.Sql.Impl.Cleanup.Cleanup3
{
	#region Model types...

	public class CleanupFileException : Exception
	{
		public Exception InnerException { get; private set; }
		public CleanupFileException(Exception innerException)
		{
			InnerException = innerException;
		}
	}
	#endregion

	internal static class CleanupHelper3
	{
		#region internal methods...

		internal static BackupObjectInfo[] GetBackupsForCleanup(CleanupInfo info)
		{
			var log = Log;
			log.Debug("{0}. Info: \"{1}\"", "GetBackupsForCleanup", info);
			BackupObjectInfo[] res;
			try
			{
				res = Net.Tortevik.DorneDex.Tools.Wcf.WcfExtensions.UsingF(LocalChannels.CreateBackupLogConnection(), f => f.GetBackupsForCleanup(info), true, 3, 1000); 
			}
			catch (Exception ex)
			{
				log.Error(ex, "GetBackupsForCleanup");
				throw new CleanupFileException(ex);
			}
			log.Debug("{0}. Return: \"{1}\"", "GetBackupsForCleanup", res);

			return res;
		}

		/// <summary>
		/// A recorded OutId takes priority and the file is looked up by id; without one, it is
		/// looked up by name in dstFolder. A null result is retried by name in the handler's
		/// CurrentFolder, and null can still be returned.
		/// </summary>
		public static IDestinationFileInfo GetDestinationFile(IFileHandler fileHandler, IDestinationFolderInfo dstFolder, ObjectFileInfo objectFileInfo, Action<Exception, bool> toLog)
		{
			IDestinationFileInfo res;

			try
			{
				res = string.IsNullOrEmpty(objectFileInfo.OutId) ? fileHandler.GetFile(dstFolder, objectFileInfo.FileName) : fileHandler.GetFileById(objectFileInfo.OutId);
			}
			catch (Exception ex)
			{
				// toLog receives each failure with true before the failure is wrapped and
				// rethrown.
				toLog(ex, true);
				throw new CleanupFileException(ex);
			}

			try
			{
				res = res == null ? fileHandler.GetFile(fileHandler.CurrentFolder, objectFileInfo.FileName) : res;
			}
			catch (Exception ex)
			{
				toLog(ex, true);
				throw new CleanupFileException(ex);
			}

			return res;
		}

		#endregion

		#region Properties...

		private static Logger Log { get { return LogManager.GetCurrentClassLogger(); } }

		#endregion
	}
}
