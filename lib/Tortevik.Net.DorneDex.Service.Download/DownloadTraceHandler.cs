using Net.Tortevik.DorneDex.Log.Download;
using Net.Tortevik.DorneDex.Tools.Wcf;
using Net.Tortevik.DorneDex.Web.Client.DownloadTrace;
using NLog;
using Tortevik.Net.DorneDex.Service.Download.Ext;
using ServiceProvider = Net.Tortevik.DorneDex.Web.Client.Model.ServiceProvider;
using LocalDownloadRunParameters = Net.Tortevik.DorneDex.Log.Download.DownloadRunParameters;
using LocalDownloadFileRunParameters = Net.Tortevik.DorneDex.Log.Download.DownloadFileRunParameters;

namespace Tortevik.Net.DorneDex.Service.Download
{
	/// <summary>
	/// Passes the download trace of an agent (a download of a backup from a destination and of each
	/// of its files) on to the web service, converting the local records to the web ones; a new
	/// client for each call. A null answer of the web service gives a null result.
	/// </summary>
	internal static class DownloadTraceHandler
	{
		public static LocalDownloadRunParameters BeginDownload(string agentKey, global::Net.Tortevik.DorneDex.Log.Download.DownloadBeginInfo beginInfo)
		{
			Log.Debug("{0}. BackupObjectId: \"{1}\".", nameof(BeginDownload), beginInfo?.BackupObjectId);
			var webData = beginInfo.ToWebData();
			return WcfExtensions.UsingF(CreateClient, client => client.BeginDownload(agentKey, webData))?.ToLocalData();
		}

		public static void EndDownload(string agentKey, global::Net.Tortevik.DorneDex.Log.Download.DownloadEndInfo endInfo)
		{
			Log.Debug("{0}. BackupObjectId: \"{1}\".", nameof(EndDownload), endInfo?.BackupObjectId);
			var webData = endInfo.ToWebData();
			WcfExtensions.UsingA(CreateClient, client => client.EndDownload(agentKey, webData));
		}

		public static LocalDownloadFileRunParameters BeginFileDownload(string agentKey, global::Net.Tortevik.DorneDex.Log.Download.DownloadFileBeginInfo beginInfo)
		{
			var webData = beginInfo.ToWebData();
			return WcfExtensions.UsingF(CreateClient, client => client.BeginFileDownload(agentKey, webData))?.ToLocalData();
		}

		public static void TraceDownload(string agentKey, global::Net.Tortevik.DorneDex.Log.Download.DownloadProgressInfo progressInfo)
		{
			var webData = progressInfo.ToWebData();
			WcfExtensions.UsingA(CreateClient, client => client.TraceDownload(agentKey, webData));
		}

		public static void EndFileDownload(string agentKey, global::Net.Tortevik.DorneDex.Log.Download.DownloadFileEndInfo endInfo)
		{
			var webData = endInfo.ToWebData();
			WcfExtensions.UsingA(CreateClient, client => client.EndFileDownload(agentKey, webData));
		}

		private static DownloadTraceClient CreateClient() => ServiceProvider.CreateDownloadTraceClient();

		private static Logger Log => LogManager.GetCurrentClassLogger();
	}
}
