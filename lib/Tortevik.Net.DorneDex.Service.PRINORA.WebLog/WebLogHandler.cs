using System;
using System.Net.Http;
using System.Text;
using System.Threading;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Context.Context.Data;
using Net.Tortevik.PRINORA.Defs.Def;
using NLog;
using Tortevik.Net.DorneDex.Service.Context;
using Tortevik.Net.DorneDex.Service.Trace.Ext;
using PrinoraSubscriptionFeatureState = Net.Tortevik.DorneDex.Web.Client.PRINORAAccount.PrinoraSubscriptionFeatureState;
using BackupWebLogState = Net.Tortevik.DorneDex.Log.Prinora.WebLogState;

namespace Tortevik.Net.DorneDex.Service.PRINORA.WebLog
{
	/// <summary>
	/// Publishes the log of a finished run (a local backup) to the web log of the web service: the
	/// run's record with its objects and log records, as XML, posted to the web log end point of the
	/// run's job. Whether the agent may publish is the licence's web log feature
	/// (PrinoraLicenseState.WebLogFeature); the end point is the one the licence gives
	/// (PrinoraLicenseState.WebLogUri), else WebLogDefs.DefaultWebLogUri (which follows the
	/// provider's ServiceHomePage setting). The run's WebLogState in routines.db records the result.
	/// </summary>
	public static class WebLogHandler
	{
		/// <summary>
		/// The states of runs whose log is still to be sent: new ones, and failed ones (which the
		/// collector retries only under its cap).
		/// </summary>
		public static readonly BackupWebLogState[] WebLogStatesForSend = { BackupWebLogState.NeedToSend, BackupWebLogState.Failed };

		/// <summary>
		/// True only while the licence's web log feature is Allow; with no licence state nothing
		/// may be published.
		/// </summary>
		public static bool IsAllowed(ServiceContext serviceContext)
		{
			var state = serviceContext.ServiceStates.PrinoraLicenseStateManager.StateObject;
			return state?.WebLogFeature != null && state.WebLogFeature.PrinoraSubscriptionFeatureState == PrinoraSubscriptionFeatureState.Allow;
		}

		/// <summary>
		/// The address of a job's web log: {web log address}/{agent}/{job}, the web log address
		/// being the licence's or the default one, the agent its guid and the job its id at the
		/// web service (the local id while the job has none there).
		/// </summary>
		public static Uri GetWebLogEndPointForJob(ServiceContext serviceContext, JobId jobId)
		{
			if (jobId == null)
				throw new ArgumentNullException(nameof(jobId));

			var webLogUri = serviceContext.ServiceStates.PrinoraLicenseStateManager.StateObject?.WebLogUri;
			if (string.IsNullOrWhiteSpace(webLogUri))
				webLogUri = WebLogDefs.DefaultWebLogUri;

			var jobKey = jobId.GlobalId != 0 ? jobId.GlobalId : jobId.LocalId;
			var agent = serviceContext.AgentIdentificator?.AgentGuid ?? Guid.Empty;
			return new Uri(webLogUri.TrimEnd('/') + "/" + agent.ToString("D") + "/" + jobKey);
		}

		/// <summary>
		/// Sends a run's log, as the collector does it (not forced).
		/// </summary>
		public static void SendWebLog(ServiceContext serviceContext, long localBackupId)
		{
			SendWebLog(serviceContext.CancellationToken, serviceContext, localBackupId, false);
		}

		/// <summary>
		/// Sends the log of the run localBackupId to its job's web log. Unless forced, a run whose
		/// state is not one to send (WebLogStatesForSend) or that has not ended is left alone.
		/// Without the licence's leave the run is marked Forbidden and nothing is sent. A sent log
		/// marks the run Sent; a failure marks it Failed and is thrown.
		/// </summary>
		public static void SendWebLog(CancellationToken cancellationToken, ServiceContext serviceContext, long localBackupId, bool force)
		{
			var log = Log;
			log.Debug("{0}. Begin. LocalBackupId: \"{1}\"; Force: \"{2}\".", nameof(SendWebLog), localBackupId, force);

			using (var databaseHandler = new RoutinesDatabaseHandler(serviceContext.Handler))
			{
				var header = databaseHandler.LoadJobBackupHeaderRecord(localBackupId)
				             ?? throw new WebLogException("Backup not found: " + localBackupId + ".", null);

				var webLogState = databaseHandler.GetBackupItem(localBackupId)?.WebLogState;
				if (!force && (header.EndTime == null || webLogState == null || Array.IndexOf(WebLogStatesForSend, webLogState.Value) < 0))
				{
					log.Debug("{0}. Return (nothing to send). WebLogState: \"{1}\".", nameof(SendWebLog), webLogState);
					return;
				}

				if (!IsAllowed(serviceContext))
				{
					databaseHandler.SetBackupWebLogForbiddenState(localBackupId);
					log.Debug("{0}. Return (forbidden by the licence).", nameof(SendWebLog));
					return;
				}

				cancellationToken.ThrowIfCancellationRequested();

				var jobId = new JobId(header.LocalId, header.GlobalId);
				var record = databaseHandler.LoadJobBackupRecord(jobId, localBackupId, true);
				record.LoadFrom(header);
				var endPoint = GetWebLogEndPointForJob(serviceContext, jobId);

				try
				{
					using (var client = new HttpClient())
					using (var content = new StringContent(record.ToXmlElement().OuterXml, Encoding.UTF8, "application/xml"))
					{
						content.Headers.Add("X-Agent-Key", serviceContext.AgentIdentificator?.AgentKey ?? string.Empty);
						using (var response = client.PostAsync(endPoint, content, cancellationToken).GetAwaiter().GetResult())
						{
							response.EnsureSuccessStatusCode();
						}
					}
				}
				catch (OperationCanceledException)
				{
					throw;
				}
				catch (Exception ex)
				{
					log.Error(ex, "{0}. Failed to send the web log. EndPoint: \"{1}\".", nameof(SendWebLog), endPoint);
					databaseHandler.SetBackupWebLogFailedState(localBackupId);
					throw new WebLogException("Failed to send the web log of backup " + localBackupId + ".", ex);
				}

				databaseHandler.SetBackupWebLogState(localBackupId, BackupWebLogState.Sent);
			}

			log.Debug("{0}. Return.", nameof(SendWebLog));
		}

		private static Logger Log => LogManager.GetCurrentClassLogger();
	}
}
