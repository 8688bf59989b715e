/*
 * Tracks the state of the product's Windows service and can start it. RefreshStatus reads the
 * state through ServiceController and turns it into ServiceStatus. StartWatch repeats that read on
 * a timer, and StartService starts the service and then watches it. Dispose stops the timer, and a
 * later StartWatch creates a new one.
 */
using System;
using System.ServiceProcess;
using System.Threading;
using Net.Tortevik.DorneDex.Provider.Context;
using Net.Tortevik.PRINORA.Context.Model.Common;

namespace Net.Tortevik.PRINORA.Context.Model.Tools.Service
{
	/// <summary>
	/// Watches the product's Windows service (its name from the product's info): <see cref="RefreshStatus"/>
	/// reads it once, <see cref="StartWatch"/> every 5 s (not when the app was told to ignore the
	/// service's state); <see cref="StartServiceCommand"/> starts it and watches it until it runs.
	/// </summary>
	public class ServiceMonitorModel : ModelBase, IDisposable
	{
		private readonly Func<string> _serviceName;
		/// <summary>
		/// The state is Unknown until the first read.
		/// </summary>
		private EnumModel<ServiceStatus> _serviceStatus = EnumModel<ServiceStatus>.GetInstanse(Service.ServiceStatus.Unknown);
		private Timer _timer;

		public ServiceMonitorModel(Func<string> serviceName = null)
		{
			// The name is fetched again on each read. By default it comes from the product info.
			_serviceName = serviceName ?? (() => ProductInfo.ProductProvider.ProductInfo.ServiceName);
			StartServiceCommand = CommandFactory.Create(p => StartService());
		}

		public EnumModel<ServiceStatus> ServiceStatus
		{
			get { return _serviceStatus; }
			private set { SetField(ref _serviceStatus, value); }
		}

		public DelegateCommand StartServiceCommand { get; }

		public void RefreshStatus()
		{
			var status = Read();
			// The value is replaced only when it differs, so listeners hear only real changes.
			if (ServiceStatus.Value != status)
			{
				ServiceStatus = EnumModel<ServiceStatus>.GetInstanse(status);
			}
		}

		public void StartWatch()
		{
			// Only one timer runs, so further calls do nothing until Dispose clears it.
			if (!AppModel.IgnoreStatusService && _timer == null)
			{
				// The first check runs at once. Later checks run on thread-pool threads, so
				// ServiceStatus can change from there.
				_timer = new Timer(s => RefreshStatus(), null, TimeSpan.Zero, TimeSpan.FromSeconds(5));
			}
		}

		public void Dispose()
		{
			_timer?.Dispose();
			_timer = null;
		}

		/// <summary>The state from the service manager's.</summary>
		public static ServiceStatus ToStatus(ServiceControllerStatus status)
		{
			switch (status)
			{
				case ServiceControllerStatus.Running:
					return Service.ServiceStatus.Started;
				case ServiceControllerStatus.StartPending:
				case ServiceControllerStatus.ContinuePending:
					return Service.ServiceStatus.Starting;
				case ServiceControllerStatus.StopPending:
				case ServiceControllerStatus.PausePending:
					return Service.ServiceStatus.Stopping;
				// Stopped, Paused and any other value count as stopped.
				default:
					return Service.ServiceStatus.Stopped;
			}
		}

		private ServiceStatus Read()
		{
			try
			{
				using (var controller = new ServiceController(_serviceName()))
				{
					return ToStatus(controller.Status);
				}
			}
			catch (InvalidOperationException)
			{
				return Service.ServiceStatus.NotInstalled;
			}
		}

		private void StartService()
		{
			using (var controller = new ServiceController(_serviceName()))
			{
				// Start does not wait for the service to run. The read that follows usually sees
				// Starting, and the watch tracks it from there. An error from Start is not caught
				// here.
				controller.Start();
			}
			RefreshStatus();
			StartWatch();
		}
	}
}
