using System;
using System.IO;
using System.Linq;
using Net.Tortevik.DorneDex.Context.Context.Data;
using Net.Tortevik.DorneDex.Log.Routines;

namespace Tortevik.Net.DorneDex.Service.Context
{
	/// <summary>
	/// The restores' share of the service's cleanup at start (CleanupProcesses).
	/// </summary>
	public partial class ServiceContext
	{
		/// <summary>
		/// Deletes the files that restores downloaded or unpacked on this machine and forgets them,
		/// but for restores whose process is still subscribed to the service: a restore left from
		/// before (its process ended with the service) never comes back for its files. A file that
		/// can't be deleted now is kept with its record, for the next start.
		/// </summary>
		private void CleanupRestoreProcesses()
		{
			var logger = Log;
			logger.Debug("{0}. Begin.", nameof(CleanupRestoreProcesses));

			var running = ServiceProcess.Processes.Values
				.Select(x => x.Channel?.RestoreId)
				.Where(x => x.HasValue)
				.Select(x => x.Value)
				.ToArray();

			using (var db = new RoutinesDatabaseHandler(Handler))
			{
				foreach (var restore in db.LoadLocalRestoreFiles(null).Where(x => !running.Contains(x.RestoreId)).GroupBy(x => x.RestoreId))
				{
					var deleted = true;
					foreach (var file in restore)
					{
						try
						{
							if (File.Exists(file.FilePath))
								File.Delete(file.FilePath);
							else if (Directory.Exists(file.FilePath))
								Directory.Delete(file.FilePath, true);
						}
						catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
						{
							deleted = false;
							logger.Warn(ex, "{0}. The file of a restore is not deleted. RestoreId: \"{1}\"; Path: \"{2}\".", nameof(CleanupRestoreProcesses), restore.Key, file.FilePath);
						}
					}

					if (deleted)
						db.DeleteLocalRestoreFiles(new LocalRestoreFilesRequest { RestoreId = restore.Key });
				}
			}

			logger.Debug("{0}. Return.", nameof(CleanupRestoreProcesses));
		}
	}
}
