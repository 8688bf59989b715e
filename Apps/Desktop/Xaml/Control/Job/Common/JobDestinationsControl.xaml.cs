using System;
using System.Windows;
using System.Windows.Controls;
using Net.Tortevik.PRINORA.Context.Events;
using Net.Tortevik.PRINORA.Context.Model;
using Net.Tortevik.PRINORA.Context.Model.Common;
using Net.Tortevik.PRINORA.Context.Model.Destination;
using Net.Tortevik.PRINORA.Context.Model.Job;
using Net.Tortevik.SQLBackupAndFTP.Form.Destination;
using PRINORA.Channel.Contract.DataContract;

namespace Net.Tortevik.SQLBackupAndFTP.Control.Job.Common
{
	/// <summary>
	/// A backup job's destinations: Remove unlinks one from the job through the service; Add opens
	/// the destination type popup (<see cref="PopupOpened"/>, <see cref="PopupClosed"/>), tells
	/// the type chosen (<see cref="AfterSelectDestinationType"/>: true, or null when none) and
	/// opens the new destination's settings window.
	/// </summary>
	public partial class JobDestinationsControl : UserControl
	{
		public JobDestinationsControl()
		{
			InitializeComponent();
			SelectDestinationTypeControl.DestinationSelected += (s, e) =>
			{
				SelectDestonationPopup.IsOpen = false;
				SelectedDestinationType = e.Value;
				AfterSelectDestinationType?.Invoke(this, new Action1EventArgs<bool?>(e.Value != null ? true : (bool?)null));
				if (e.Value != null)
				{
					OpenDestinationSettingsWindow(e.Value);
				}
			};
		}

		/// <summary>Raised when the settings window of a new destination is activated.</summary>
		public event EventHandler DestinationSettingsWindowActivated;

		/// <summary>
		/// The settings window of a new destination of the kind chosen; one saved joins the job's list.
		/// </summary>
		private void OpenDestinationSettingsWindow(DestinationTypeItemModel destinationType)
		{
			if (!(DataContext is BackupJobSettingsModel job) || !(job.JobId is int jobId))
			{
				return;
			}
			try
			{
				var window = new DestinationSettingsWindow(jobId, destinationType) { Owner = Window.GetWindow(this) };
				window.Activated += (s, e) => DestinationSettingsWindowActivated?.Invoke(this, e);
				if (window.ShowDialog() == true && window.Saved?.Destination is DestinationShortInfo saved)
				{
					job.DestinationItems.JobDestinationItems.Add(new JobDestinationItemModel(saved.Id, saved.Name, saved.DestinationType));
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(Window.GetWindow(this), ex.Message, job.JobName, MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		public event EventHandler PopupOpened;

		public event EventHandler PopupClosed;

		public event EventHandler<Action1EventArgs<bool?>> AfterSelectDestinationType;

		/// <summary>The destination type chosen last in the popup.</summary>
		public DestinationTypeItemModel SelectedDestinationType { get; private set; }

		private void AddDestinationButton_OnClick(object sender, RoutedEventArgs e)
		{
			SelectDestonationPopup.IsOpen = true;
		}

		private void SelectDestonationPopup_OnOpened(object sender, EventArgs e)
		{
			PopupOpened?.Invoke(sender, e);
		}

		private void SelectDestonationPopup_OnClosed(object sender, EventArgs e)
		{
			PopupClosed?.Invoke(sender, e);
		}

		private void RemoveButton_OnClick(object sender, RoutedEventArgs e)
		{
			if ((sender as FrameworkElement)?.DataContext is JobDestinationItemModel item && DataContext is BackupJobSettingsModel job && job.JobId is int jobId)
			{
				try
				{
					AppModel.Instance.AppController.ChannelHandler.RunF(s => s.DeleteJobDestination(jobId, item.DestinationId)).GetValueOrThrow();
					job.DestinationItems.JobDestinationItems.Remove(item);
				}
				catch (Exception ex)
				{
					MessageBox.Show(Window.GetWindow(this), ex.Message, job.JobName, MessageBoxButton.OK, MessageBoxImage.Error);
				}
			}
		}
	}
}
