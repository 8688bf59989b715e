/*
 * Two cleanup lookups that log any failure and rethrow it wrapped in a CleanupFileException. One
 * asks the backup log service, over a local channel, which backups are due for cleanup. The other
 * finds a backup's file on a destination through an IFileHandler.
 */
using System;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Net.Tortevik.DorneDex.Log.Backup;
using Net.Tortevik.DorneDex.Log.Communication;
using Net.Tortevik.DorneDex.Log.Trace;
using NLog;
using Net.Tortevik.DorneDex.Destination.Core;
using Net.Tortevik.DorneDex.Tools.Wcf;

namespace Net.Tortevik.DorneDex.Job.Business.Common.Cleanup
{
	static class CleanupHelper3
	{
		internal static BackupObjectInfo[] GetBackupsForCleanup(CleanupInfo info)
		{
			var log = Log;
			log.Debug("{0}. Begin. Info: \"{1}\".", nameof(GetBackupsForCleanup), info);
			BackupObjectInfo[] result;

			try
			{
				// A new channel factory is created for each call, and UsingF hands back whatever
				// the service call returns.
				result = LocalChannels.CreateBackupLogChannelFactory().UsingF((f) => f.GetBackupsForCleanup(info));
			}
			catch (Exception ex)
			{
				log.Error(ex, nameof(GetBackupsForCleanup));
				throw new CleanupFileException(ex);
			}

			log.Debug("{0}. Return: \"{1}\".", nameof(GetBackupsForCleanup), result);
			return result;
		}

		public static IDestinationFileInfo GetDestinationFile(IFileHandler fileHandler, IDestinationFolderInfo dstFolder, ObjectFileInfo objectFileInfo, Action<Exception, bool> toLog)
		{
			IDestinationFileInfo dstBackupFileInfo;
			try
			{
				// A non-empty OutId identifies the file directly; otherwise the file is looked up
				// by name in the given destination folder.
				dstBackupFileInfo = string.IsNullOrEmpty(objectFileInfo.OutId)
					                   ? fileHandler.GetFile(dstFolder, objectFileInfo.FileName)
					                   : fileHandler.GetFileById(objectFileInfo.OutId);
			}
			catch (Exception ex)
			{
				toLog(ex, true);
				throw new CleanupFileException(ex);
			}

			try
			{
				// If the first lookup found nothing, a second lookup by name is made in the
				// handler's CurrentFolder; null is returned if that also finds nothing.
				if (dstBackupFileInfo == null)
				{
					dstBackupFileInfo = fileHandler.GetFile(fileHandler.CurrentFolder, objectFileInfo.FileName);
				}
			}
			catch (Exception ex)
			{
				toLog(ex, true);
				throw new CleanupFileException(ex);
			}

			return dstBackupFileInfo;
		}

		private static Logger Log => LogManager.GetCurrentClassLogger();
	}
}
