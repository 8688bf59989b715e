using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Net.Tortevik.DorneDex.Context.Context.Data;
using Net.Tortevik.DorneDex.Tools.Wcf;
using Net.Tortevik.DorneDex.Web.Client.Model;
using Net.Tortevik.DorneDex.Web.Client.MonitoringFolder;
using NLog;
using Tortevik.Net.DorneDex.Service.Context;
using Tortevik.Net.DorneDex.Service.Scheduler;

namespace Tortevik.Net.DorneDex.Service.MonitoringFolder
{
	/// <summary>
	/// Folder monitoring: measures the folders of this machine's drives (DriveScanner) and sends the
	/// sizes to the web service. The scheduler runs it every RepeatInterval seconds while the agent
	/// profile has folder monitoring on; a command (MonitoringFolderAction) runs it at once, for all
	/// drives or one. One collection runs at a time; a call made while one runs does nothing.
	/// </summary>
	public class MonitoringFolderService : BaseServiceSchedule
	{
		/// <summary>
		/// Folders smaller than this (bytes) are counted in their parent but not reported alone.
		/// </summary>
		public const long MinDirectorySize = 100L * 1024 * 1024;

		private int _inProgress;

		public MonitoringFolderService(ServiceContext serviceContext) : base(serviceContext)
		{
		}

		protected override string ServiceName => "MonitoringFolderService";

		protected override int RepeatInterval => 6 * 60 * 60;

		protected override int DeleayAfterStart => 5 * 60;

		public bool InProgress => _inProgress != 0;

		public override void Action()
		{
			try
			{
				CollectFolderInfos(false, null);
			}
			catch (Exception ex)
			{
				Log.Error(ex, nameof(Action));
			}
		}

		/// <summary>
		/// Measures the drives' folders (only <paramref name="drive"/> when given, e.g. "C:\" or "/")
		/// and sends them; unless <paramref name="forced"/>, only while the profile has folder
		/// monitoring on. Returns the number of folders sent (0 when nothing ran).
		/// </summary>
		public int CollectFolderInfos(bool forced, string drive)
		{
			Log.Debug("{0}. Begin. Forced: \"{1}\"; Drive: \"{2}\".", nameof(CollectFolderInfos), forced, drive);

			if (!forced && !IsActive())
			{
				Log.Debug("{0}. Folder monitoring is off.", nameof(CollectFolderInfos));
				return 0;
			}

			if (Interlocked.CompareExchange(ref _inProgress, 1, 0) != 0)
			{
				Log.Debug("{0}. A collection is already running.", nameof(CollectFolderInfos));
				return 0;
			}

			try
			{
				var drives = SelectDrives(drive);
				var roots = DriveScanner.GetDriveSizeInfosAsync(ServiceContext.CancellationToken, drives, MinDirectorySize).GetAwaiter().GetResult();
				var infos = ToWebData(roots, DateTime.UtcNow);

				var agentKey = ServiceContext.AgentIdentificator?.AgentKey;
				if (string.IsNullOrEmpty(agentKey))
				{
					Log.Debug("{0}. The agent has no key: nothing is sent.", nameof(CollectFolderInfos));
					return 0;
				}

				WcfExtensions.UsingA(ServiceProvider.CreateMonitoringFolderClient, client => client.PutFolderStatistick(agentKey, infos));

				Log.Debug("{0}. Return: \"{1}\" folders.", nameof(CollectFolderInfos), infos.Length);
				return infos.Length;
			}
			finally
			{
				Interlocked.Exchange(ref _inProgress, 0);
			}
		}

		/// <summary>
		/// The folders of the scanned roots as the web service takes them, parents before children.
		/// </summary>
		public static FolderDataInfo[] ToWebData(IEnumerable<DirectorySizeInfo> roots, DateTime stateDate)
		{
			return roots
				.SelectMany(root => root.Flatten())
				.Select(x => new FolderDataInfo
				{
					FolderId = x.Id,
					ParentId = x.ParentId,
					FolderName = x.Name,
					Size = x.Size,
					LastUpdate = stateDate,
					StateDate = stateDate,
					UnreliableSize = x.IsLimitedAccess,
				})
				.ToArray();
		}

		/// <summary>
		/// null: every ready drive that is no CD and no network drive (DriveScanner's choice); else
		/// the drive of that name (case and a trailing separator do not matter).
		/// </summary>
		private static IEnumerable<DriveInfo> SelectDrives(string drive)
		{
			if (string.IsNullOrEmpty(drive))
				return null;

			var name = Normalize(drive);
			var result = DriveInfo.GetDrives().Where(x => x.IsReady && string.Equals(Normalize(x.Name), name, StringComparison.OrdinalIgnoreCase)).ToArray();
			if (result.Length == 0)
				throw new DirectoryNotFoundException($"The drive \"{drive}\" is not found or not ready.");
			return result;
		}

		private static string Normalize(string drive)
		{
			var trimmed = drive.TrimEnd('\\', '/');
			return trimmed.Length == 0 ? drive.Substring(0, 1) : trimmed;
		}

		private bool IsActive()
		{
			using (var handler = new ContextDatabaseHandler(ServiceContext.Handler))
			{
				return handler.Profile.LoadAgentProfile()?.IsActiveMonitoringFolder == true;
			}
		}

		private static Logger Log => LogManager.GetCurrentClassLogger();
	}
}
