using System;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Input;

using NLog;
using DorneDex.App.Context.Model.Threading;
using DorneDex.App.Context.Model.Common;
using DorneDex.App.Config.Properties;
using DorneDex.App.Config.Resources;

namespace DorneDex.App.Config.Forms
{
	/// <summary>
	/// The main close request window.
	/// </summary>
	public partial class MainCloseRequestWindow
	{

		/// <summary>
		/// The shown indicator.
		/// </summary>
		private bool _shown;

		/// <summary>
		/// The countdown timer.
		/// </summary>
		private CountdownTimerModel _countdownTimer;

		/// <summary>
		/// The request value on load.
		/// </summary>
		private bool? _requestValue;


		/// <summary>
		/// Initializes a new instances of the <see cref="MainCloseRequestWindow"/> class.
		/// </summary>
		public MainCloseRequestWindow()
		{
			InitializeComponent();
		}


		/// <summary>
		/// Logging.
		/// </summary>
		private static Logger Log
		{
			get
			{
				return LogManager.GetCurrentClassLogger();
			}
		}

		/// <summary>
		/// The window loaded event handler.
		/// </summary>
		/// <param name="sender">
		/// The sender.
		/// </param>
		/// <param name="e">
		/// The event arguments.
		/// </param>
		/// <remarks>
		/// Only way to update bound <see cref="System.Windows.Controls.CheckBox.IsChecked"/> value.
		/// </remarks>
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			if (!DataModel.IsDesignMode)
			{
				// Kept so the OK handler can skip saving when the choice did not change.
				_requestValue = GetRequestValue();
				// The setting is stored as "ask on close", while the check box shows the inverse,
				// so the value is negated here and again when saving.
				RequestCheckBox.IsChecked = !_requestValue.Value;
			}
		}

		/// <summary>
		/// The window activated event handler.
		/// </summary>
		/// <param name="sender">
		/// The sender.
		/// </param>
		/// <param name="e">
		/// The event arguments.
		/// </param>
		private void Window_Activated(object sender, EventArgs e)
		{
			if (!_shown)
			{
				// Deferred to idle priority so the button exists and can take focus before the
				// countdown starts; the command is raised from the button later.
				Dispatcher.InvokeAsync(() =>
				{
					OkButton.Focus();
					// NOTE: only focused button has access to routed commands!
					_countdownTimer = CreateCountdownTimer();
				}, DispatcherPriority.ApplicationIdle);
				// Set before the deferred work runs, so later activations never start a second
				// timer.
				_shown = true;
			}
		}

		/// <summary>
		/// The window closed event handler.
		/// </summary>
		/// <param name="sender">
		/// The sender.
		/// </param>
		/// <param name="e">
		/// The event arguments.
		/// </param>
		private void Window_Closed(object sender, EventArgs e)
		{
			if (_shown)
			{
				if (_countdownTimer != null)
				{
					// The timer may still be null if the window closes before the deferred start
					// has run.
					_countdownTimer.Stop();
				}
				_shown = false;
			}
		}

		/// <summary>
		/// The ok lost focus event handler.
		/// </summary>
		/// <param name="sender">
		/// The sender.
		/// </param>
		/// <param name="e">
		/// The event arguments.
		/// </param>
		private void OkButton_LostFocus(object sender, RoutedEventArgs e)
		{
			// Once the user moves focus away, the automatic confirmation stops and the button text
			// returns to the plain caption.
			if (_countdownTimer != null)
			{
				_countdownTimer.Stop();
			}
			Dispatcher.InvokeAsync<object>(() =>
			{
				return OkButton.Content = Resource.Ui_OkCommandText;
			}, DispatcherPriority.ApplicationIdle);
		}

		/// <summary>
		/// Creates new countdown timer for 30 seconds.
		/// </summary>
		/// <returns>
		/// The created countdown timer.
		/// </returns>
		private CountdownTimerModel CreateCountdownTimer()
		{
			CountdownTimerModel timer;

			timer = new CountdownTimerModel();
			timer.PropertyChanged += CountdownTimer_PropertyChanged;
			// Ticks every second from one second on, counting down from 30; at zero the dialog
			// confirms itself.
			timer.Start(TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1), 30);
			return timer;
		}

		/// <summary>
		/// The countdown timer property changed event handler.
		/// </summary>
		/// <param name="sender">
		/// The sender.
		/// </param>
		/// <param name="e">
		/// The event arguments.
		/// </param>
		private void CountdownTimer_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "Value")
			{
				var countdownTimer = sender as CountdownTimerModel;

				// At zero the OK command is raised through the button instead of showing the
				// count; if the command resource is missing, the button keeps showing the count.
				if (countdownTimer.Value <= 0)
				{
					var okCommand = Resources["OkCommand"] as RoutedCommand;

					if (okCommand != null)
					{
						Dispatcher.InvokeAsync(() =>
						{
							okCommand.Execute(null, OkButton);
						}, DispatcherPriority.ApplicationIdle);
						return;
					}
				}
				// Runs for every tick above zero, e.g. 30, 29, down to 1, updating the caption
				// with the remaining seconds.
				Dispatcher.InvokeAsync<object>(() =>
				{
					return OkButton.Content = string.Format(
						Resource.Ui_OkCountdownCommandText1,
						countdownTimer.Value);
				}, DispatcherPriority.Render);
			}
		}

		/// <summary>
		/// Gets the request value.
		/// </summary>
		/// <returns>
		/// The request value.
		/// </returns>
		private static bool GetRequestValue()
		{
			string LogMember = "GetRequestValue";
			var value = false;
			var log = Log;

			log.Debug("{0}. Begin.", LogMember);
			try
			{
				value = Settings.Default.MainWindowCloseRequest;
			}
			catch (Exception ex)
			{
				log.Error(ex, LogMember);
				// If the setting cannot be read, the dialog defaults to asking on close.
				value = true;
			}
			log.Debug("{0}. Return: \"{1}\".", LogMember, value);
			return (value);
		}

		/// <summary>
		/// Save request value.
		/// </summary>
		/// <param name="value">
		/// The request value.
		/// </param>
		private static void SaveRequestValue(
			bool value)
		{
			string LogMember = "SaveRequestValue";
			var log = Log;
			var settings = Settings.Default;

			log.Debug("{0}. Begin. Value: \"{1}\".", LogMember, value);
			try
			{
				settings.MainWindowCloseRequest = value;
				settings.Save();
			}
			catch (System.Configuration.ConfigurationErrorsException ex)
			{
				log.Error(ex, "{0}. Configuration error. Reset the configuration.", LogMember);
				// A configuration error resets the stored settings rather than leaving them
				// unreadable; other failures are only logged, so the choice is lost.
				Tools.ConfigurationTools.ResetConfiguration(settings, ex);
			}
			catch (Exception ex)
			{
				log.Error(ex, LogMember);
			}
			log.Debug("{0}. Return.", LogMember);
		}

		/// <summary>
		/// The ok command executed event handler.
		/// </summary>
		/// <param name="sender">
		/// The sender.
		/// </param>
		/// <param name="e">
		/// The event arguments.
		/// </param>
		private void OkCommand_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			// Saves only when the check box differs from the value read on load; relies on
			// Window_Loaded having set both.
			if (_requestValue.Value != !RequestCheckBox.IsChecked.Value)
			{
				SaveRequestValue(!RequestCheckBox.IsChecked.Value);
			}
			DialogResult = true;
		}

		/// <summary>
		/// The cancel command can execute event handler.
		/// </summary>
		/// <param name="sender">
		/// The sender.
		/// </param>
		/// <param name="e">
		/// The event arguments.
		/// </param>
		private void CancelCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}

		/// <summary>
		/// The cancel command executed event handler.
		/// </summary>
		/// <param name="sender">
		/// The sender.
		/// </param>
		/// <param name="e">
		/// The event arguments.
		/// </param>
		private void CancelCommand_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			DialogResult = false;
		}
	}
}
