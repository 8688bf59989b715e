using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using DorneDex.Agent.Config.Controller;
using DorneDex.Agent.Config.Model;

namespace DorneDex.Agent.Config.Controls
{
	/// <summary>
	/// Shows the agent's settings and refreshes them from the service every few seconds (and on
	/// Refresh) through AgentSettingsController, off the UI thread.
	/// </summary>
	public partial class MainWindow : Window
	{
		private static readonly TimeSpan RefreshPeriod = TimeSpan.FromSeconds(5);

		private readonly DispatcherTimer _timer;
		private AgentSettingsController _controller;
		private Task _refresh = Task.CompletedTask;

		public MainWindow()
		{
			InitializeComponent();
			_timer = new DispatcherTimer { Interval = RefreshPeriod };
			_timer.Tick += (s, e) => Refresh();
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			var model = (AppDataModel)DataContext;
			_controller = new AgentSettingsController(model.Settings);
			Refresh();
			_timer.Start();
		}

		private void Window_Closed(object sender, EventArgs e)
		{
			_timer.Stop();
		}

		private void RefreshCommand_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			Refresh();
		}

		/// <summary>
		/// One refresh at a time, on a worker (WPF's bindings take the model's property changes
		/// from any thread).
		/// </summary>
		private void Refresh()
		{
			if (_controller == null || !_refresh.IsCompleted)
				return;
			_refresh = Task.Run(_controller.Refresh);
		}
	}
}
