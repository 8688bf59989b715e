/*
 * Hosts the guarding loop as a Windows service: OnStart creates a token and starts the loop, and
 * OnStop sets IsCancel, cancels the token and blocks until the loop ends.
 */
using System.ComponentModel;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;

namespace DorneDex.WatchDogService
{
	public class WatchDogService : ServiceBase
	{
		private Task _mainTask;

		private CancellationTokenSource _cts;

		private IContainer components = null;

		public WatchDogService()
		{
			InitializeComponent();
			// Must follow InitializeComponent, which would otherwise leave the designer name
			// Service1.
			ServiceName = TargetServiceProvider.ServiceName + " (Watchdog)";
		}

		protected override void OnStart(string[] args)
		{
			_cts = new CancellationTokenSource();
			_mainTask = WatchDogHandler.RunGuarding(this, _cts.Token);
			_mainTask.Start();
		}

		protected override void OnStop()
		{
			WatchDogHandler.IsCancel = true;
			try
			{
				_cts?.Cancel();
			}
			catch
			{
			}
			try
			{
				// Errors from cancelling or waiting are swallowed, so stopping always completes.
				_mainTask?.Wait();
			}
			catch
			{
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			ServiceName = "Service1";
		}

		#endregion Component Designer generated code
	}
}
