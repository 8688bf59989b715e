using System.ServiceProcess;

namespace DorneDex.Agent.Config.Model
{
	/// <summary>
	/// State of the agent's NT service: null when the service is not installed or can't be asked.
	/// App subscribes to the service process when it turns Running and unsubscribes when it stops.
	/// </summary>
	public class ServiceModel : NotifyModel
	{
		private ServiceControllerStatus? _serviceStatus;
		private string _serviceName;

		public string ServiceName
		{
			get { return _serviceName; }
			set { Set(ref _serviceName, value); }
		}

		public ServiceControllerStatus? ServiceStatus
		{
			get { return _serviceStatus; }
			set { Set(ref _serviceStatus, value); }
		}

		public bool IsRunning => ServiceStatus == ServiceControllerStatus.Running;
	}
}
