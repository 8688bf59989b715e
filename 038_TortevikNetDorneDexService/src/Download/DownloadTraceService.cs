/*
 * Serves download-trace calls from one shared service instance. Each call is forwarded to the
 * static DownloadTraceHandler, tagged with the agent key taken from the shared ServiceContext. The
 * isRestoreProcess flags are accepted but not passed on. GetTraceInterval hands clients a fixed
 * constant.
 */
using System.ServiceModel;
using Net.Tortevik.DorneDex.Log.Download;
using Tortevik.Net.DorneDex.Service.Context;

namespace Tortevik.Net.DorneDex.Service.Download
{
	/// <summary>
	/// With a single instance and Multiple concurrency, calls from different clients can run at the
	/// same time on this object, so it holds no per-call state beyond the read-only Context.
	/// </summary>
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, IncludeExceptionDetailInFaults = true)]
	internal class DownloadTraceService : IDownloadTrace
	{
		/// <summary>
		/// This is the value GetTraceInterval returns, unchanged, to every caller.
		/// </summary>
		const double IntervalDownloadTrace = 20D;
		public ServiceContext Context { get; }

		public DownloadTraceService(ServiceContext context)
		{
			Context = context;
		}

		public DownloadRunParameters BeginDownload(DownloadBeginInfo beginInfo)
		{
			return DownloadTraceHandler.BeginDownload(Context.AgentIdentificator.AgentKey, beginInfo);
		}

		public void EndDownload(DownloadEndInfo endInfo, bool isRestoreProcess)
		{
			DownloadTraceHandler.EndDownload(Context.AgentIdentificator.AgentKey, endInfo);
		}

		public DownloadFileRunParameters BeginFileDownload(DownloadFileBeginInfo beginInfo, bool isRetoreProcess)
		{
			return DownloadTraceHandler.BeginFileDownload(Context.AgentIdentificator.AgentKey, beginInfo);
		}

		public void TraceDownload(DownloadProgressInfo progressInfo, bool isRetoreProcess)
		{
			DownloadTraceHandler.TraceDownload(Context.AgentIdentificator.AgentKey, progressInfo);
		}

		public double GetTraceInterval()
		{
			return IntervalDownloadTrace;
		}

		public void EndFileDownload(DownloadFileEndInfo endInfo)
		{
			DownloadTraceHandler.EndFileDownload(Context.AgentIdentificator.AgentKey, endInfo);
		}
	}
}
