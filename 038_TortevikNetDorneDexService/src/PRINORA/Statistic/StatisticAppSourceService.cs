/*
 * Periodically uploads application statistics to the account API through the scheduler base class.
 * The start delay is derived from the last recorded upload time, so a restart keeps the cadence.
 * Action builds the statistics XML and sends it with a token made by signing the agent key. It
 * then stamps the upload time on every run, whether or not it sent anything.
 */
using System;
using System.Xml.Linq;
using NLog;
using Net.Tortevik.DorneDex.Tools.Encryption;
using Net.Tortevik.DorneDex.Web.Client.PRINORAAccount;
using Tortevik.Net.DorneDex.Service.Context;
using Tortevik.Net.DorneDex.Service.Scheduler;
using Tortevik.Net.DorneDex.Service.State.States;
using Tortevik.Net.DorneDex.Service.PRINORA.AgentIdentificator;

namespace Tortevik.Net.DorneDex.Service.PRINORA.Statistic
{
	public class StatisticAppSourceService : BaseServiceSchedule
	{
		public StatisticAppSourceService(ServiceContext serviceContext) : base(serviceContext) {}

		protected override string ServiceName
		{
			get { return "StatisticAppDataHelper"; }
		}

		protected override int RepeatInterval
		{
			// 1 day, 3 h, 5 min and 7 s, which is 97507 seconds between runs.
			get { return (int)new TimeSpan(1, 3, 5, 7, 0).TotalSeconds; }
		}

		protected const int DefaultDeleayAfterStart = 0x3F;
		protected override int DeleayAfterStart
		{
			get
			{
				int deleayAfterStart;
				try
				{
					// A null state or a null date both fall back to the default delay.
					DateTime? uploadStatisticDate = ServiceContext.ServiceStates.PrinoraLogStateManager.StateObject?.UploadStatisticDate;
					if (uploadStatisticDate == null)
					{
						deleayAfterStart = DefaultDeleayAfterStart;
					}
					else
					{
						// Waits out the rest of the interval since the last upload. For example,
						// an upload 1000 s ago gives 97507 − 1000 = 96507 s, and once overdue the
						// default delay applies.
						deleayAfterStart = (DateTime.UtcNow - uploadStatisticDate.Value).TotalSeconds > RepeatInterval
							? DefaultDeleayAfterStart
							: RepeatInterval - (int)(DateTime.UtcNow - uploadStatisticDate.Value).TotalSeconds;
					}
				}
				catch (Exception e)
				{
					Log.Error(e, "DeleayAfterStart");
					deleayAfterStart = DefaultDeleayAfterStart;
				}

				return deleayAfterStart;
			}
		}

		public override void Action()
		{
			var log = Log;
			try
			{
				// Missing agent settings mean disabled, while a missing license state means
				// allowed.
				if (ServiceContext.ServiceStates.PrinoraAgentSettingsStateManager.StateObject?.IsActiveUploadStatistic ?? false)
				{
					if (ServiceContext.ServiceStates.PrinoraLicenseStateManager.StateObject?.AllowUploadStatistic ?? true)
					{
						XNode document = StatisticAppDataHelper.GetStatistic(ServiceContext);
						// Serialized as one unformatted string, which the closure below captures.
						var configuration = document.ToString(SaveOptions.DisableFormatting);
						log.Debug("{0}. Send configuration.", "Action");

						// The helper supplies the client and the agent identificator; the returned
						// bool is unused here.
						PrinoraAgentKeyHandler.PrinoraAccountApiInvoke<bool>(ServiceContext, (client, identificator) =>
						{
							client.UploadConfigurationFeature(new PrinoraConfigurationFeatureDto
							{
								AgentKey = identificator.AgentKey,
								AccessToken = Cryptography.Sign(identificator.AgentKey),
								Configuration = configuration
							});

							return true;
						});
					}
					else
					{
						log.Debug("{0}. Statistic uploading is not allowed", "Action");
					}
				}
				else
				{
					log.Debug("{0}. Statistic uploading is disabled", "Action");
				}
			}
			finally
			{
				// Runs even when the upload is skipped or throws, so the next start delay counts
				// from this attempt; exceptions still propagate to the caller.
				ServiceContext.ServiceStates.PrinoraLogStateManager.EditState(state =>
				{
					if (state == null)
					{
						state = new PrinoraLogState();
					}

					state.UploadStatisticDate = DateTime.UtcNow;

					return state;
				});
			}
		}

		private static Logger Log
		{
			get { return LogManager.GetCurrentClassLogger(); }
		}
	}
}
