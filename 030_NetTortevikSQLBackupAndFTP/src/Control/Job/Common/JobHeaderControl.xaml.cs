/*
 * Runs the job shown in the header and manages the job-name edit box. To run, it takes settings
 * from a BeforeRun handler, or else from the DataContext. It then finds the job item whose JobId
 * matches in the settings' job list and executes its RunJobCommand. Any failure is logged and
 * shown as an error message. When the name box loses focus while editing, a check one second later
 * cancels the edit unless focus has come back.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using NLog;
using Net.Tortevik.PRINORA.Context.Events;
using Net.Tortevik.PRINORA.Context.Model.Job;
using Net.Tortevik.PRINORA.Context.Resources;
using Net.Tortevik.SQLBackupAndFTP;
using Net.Tortevik.SQLBackupAndFTP.Control.Common;

namespace Net.Tortevik.SQLBackupAndFTP.Control.Job.Common
{
	public partial class JobHeaderControl
	{
		public JobHeaderControl()
		{
			InitializeComponent();
		}


		public event EventHandler<FuncEventArgs<BaseJobSettingsModel>> BeforeRun;
		/// <summary>
		/// Returns null when nobody subscribed, and the caller falls back to the DataContext in
		/// that case as well as when a handler left Value null.
		/// </summary>
		private FuncEventArgs<BaseJobSettingsModel> RaiseBeforeRun()
		{
			var handlerBeforeRun = this.BeforeRun;
			var result = handlerBeforeRun == null ? null : new FuncEventArgs<BaseJobSettingsModel>();
			handlerBeforeRun?.Invoke(this, result);

			return result;
		}
	}

	partial class JobHeaderControl
	{
		/// <summary>
		/// Looks the logger up on every access instead of keeping it in a field.
		/// </summary>
		private static Logger Log
		{
			get
			{
				return LogManager.GetCurrentClassLogger();
			}
		}
	}

	partial class JobHeaderControl
	{
		private void JobNameTextEditBlock_OnLostFocus(object sender, RoutedEventArgs e)
		{
			var textEditBlock = sender as TextEditBlock;

			if (textEditBlock.State == TextEditBlockState.Editing && !textEditBlock.IsFocused)
			{

				// The delay runs on a background task, and the state is rechecked on the UI thread
				// afterwards. Clicking back into the box, or into a child of it
				// (IsKeyboardFocusWithin), within one second keeps the edit alive.
				Task.Factory.StartNew(() =>
				{
					Thread.Sleep(1000);
					textEditBlock.Dispatcher.Invoke( DispatcherPriority.Normal, new Action(() =>
					{
						if (textEditBlock.State == TextEditBlockState.Editing && !textEditBlock.IsFocused && !textEditBlock.IsKeyboardFocusWithin)
						{
							textEditBlock.SetCurrentValue(TextEditBlock.StateProperty, TextEditBlockState.Cancelled);
						}
					}));
				});

			}
		}
	}

	partial class JobHeaderControl
	{
		private void RunJobOnClick(object sender, RoutedEventArgs e)
		{
			Log.Debug($"{nameof(RunJobOnClick)}. Begin.");
			try
			{
				var eventArgs = this.RaiseBeforeRun();
				var jobSettings = eventArgs?.Value ?? this.DataContext as BaseJobSettingsModel;

				if (jobSettings == null)
				{
					throw new InvalidOperationException(Resource.Ui_JobSettingsIsNullErrorMessage);
				}

				// Throws when no job in the list has the settings' JobId, and the catch below
				// reports it.
				var model = jobSettings.JobItems.Jobs.FirstOrDefault((item) => item.JobId == jobSettings.JobId)
					?? throw new InvalidOperationException(Resource.Ui_JobItemNotFoundErrorMessage);

				model.RunJobCommand.Execute(model.JobId);
			}
			catch (Exception ex)
			{
				Log.Error(ex, nameof(RunJobOnClick));
				App.ShowErrorMessage(ex);
			}
			Log.Debug($"{nameof(RunJobOnClick)}. Return.");
		}
	}

}
