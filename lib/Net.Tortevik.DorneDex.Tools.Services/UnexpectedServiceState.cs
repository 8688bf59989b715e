using System;
using System.ServiceProcess;

namespace Net.Tortevik.DorneDex.Tools.Services
{
	/// <summary>
	/// A Windows service that is not in the state it was asked to reach.
	/// </summary>
	[Serializable]
	public class UnexpectedServiceState : InvalidOperationException
	{
		public UnexpectedServiceState(string serviceName, ServiceControllerStatus status, string message)
			: base(message)
		{
			ServiceName = serviceName;
			Status = status;
		}

		public string ServiceName { get; }

		public ServiceControllerStatus Status { get; }
	}
}
