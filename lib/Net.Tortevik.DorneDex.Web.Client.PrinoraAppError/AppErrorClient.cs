namespace Net.Tortevik.DorneDex.Web.Client.PrinoraAppError
{
	/// <summary>
	/// WCF client of the web service contract IAppError; the address and binding come from
	/// Model.ServiceProvider.
	/// </summary>
	public partial class AppErrorClient : System.ServiceModel.ClientBase<IAppError>, IAppError
	{
		/// <summary>
		/// One channel per client, unusable after a communication error. Calls block until reply or
		/// timeout.
		/// </summary>
		public AppErrorClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress)
			: base(binding, remoteAddress)
		{
		}

		public NlogConfigurationDataInfo TraceError(System.Guid installationId, AppErrorDataInfo errorDataInfo)
		{
			return Channel.TraceError(installationId, errorDataInfo);
		}

		public TraceAppErrorResponseDto TraceAppError(AppErrorDto errorDataInfo)
		{
			return Channel.TraceAppError(errorDataInfo);
		}

		public TraceJobErrorResponseDto TraceJobError(JobErrorDto errorDataInfo)
		{
			return Channel.TraceJobError(errorDataInfo);
		}

		/// <summary>
		/// The whole ErrorSyncDto goes out in one message, so long hash lists make one large
		/// request.
		/// </summary>
		public ErrorSyncResponseDto SyncErrorState(ErrorSyncDto errorHashSyncDtos)
		{
			return Channel.SyncErrorState(errorHashSyncDtos);
		}

		public NlogConfigurationDataInfo GetLogConfiguration(System.Guid installationId)
		{
			return Channel.GetLogConfiguration(installationId);
		}

		public NlogConfigurationDataInfo UploadNlog(System.Guid guid, LogInfo logInfo)
		{
			return Channel.UploadNlog(guid, logInfo);
		}
	}
}
