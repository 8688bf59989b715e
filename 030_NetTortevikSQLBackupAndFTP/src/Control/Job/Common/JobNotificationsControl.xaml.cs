/*
 * Handles the job's notification settings: the email advanced settings, the email confirmation
 * checkbox, and adding and editing notification channels. Email settings are read through
 * GetterEmailSettings and written through SetterEmailAdvancedSettings. They are edited on a clone,
 * so a cancelled dialog leaves them as they were. A checkbox toggles a context menu of channel
 * types. Choosing one runs a command whose AfterExecute is hooked while that type model is the
 * button's DataContext. That leads either to a license-upgrade prompt or to a settings window for
 * a new channel, which is added on OK. Existing channels are also edited on a clone and copied
 * back with Load on OK.
 */
using System;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Net.Tortevik.PRINORA.Context;
using Net.Tortevik.PRINORA.Context.Converters;
using Net.Tortevik.PRINORA.Context.Events;
using Net.Tortevik.PRINORA.Context.Extensions;
using Net.Tortevik.PRINORA.Context.Model;
using Net.Tortevik.PRINORA.Context.Model.Common;
using Net.Tortevik.PRINORA.Context.Model.Job;
using Net.Tortevik.PRINORA.Context.Model.Job.JobInfo.Email;
using Net.Tortevik.PRINORA.Context.Model.NotificationChannel;
using Net.Tortevik.PRINORA.Context.Resources;
using Net.Tortevik.SQLBackupAndFTP.Form;

namespace Net.Tortevik.SQLBackupAndFTP.Control.Job.Common
{
	public partial class JobNotificationsControl
	{
		public JobNotificationsControl()
		{
			InitializeComponent();
		}

		public event EventHandler<Func1EventArgs<EmailInfoModel, BaseJobSettingsModel>> GetterEmailSettings;
		/// <summary>
		/// Yields null when no handler is attached; otherwise it yields the Result the handlers
		/// placed on the args.
		/// </summary>
		private EmailInfoModel RaiseGetterEmailSettings(BaseJobSettingsModel model)
		{
			return this.GetterEmailSettings == null ? null : new Func1EventArgs<EmailInfoModel, BaseJobSettingsModel>(model).With(p => GetterEmailSettings(this, p)).Result;
		}

		public event EventHandler<Action2EventArgs<BaseJobSettingsModel, EmailAdvancedSettingsModel>> SetterEmailAdvancedSettings;
		private void RaiseSetterEmailAdvancedSettings(BaseJobSettingsModel jobSettings, EmailAdvancedSettingsModel emailSettings)
		{
			this.SetterEmailAdvancedSettings?.Invoke(this, new Action2EventArgs<BaseJobSettingsModel, EmailAdvancedSettingsModel>(jobSettings, emailSettings));
		}

		#region EmailInfoSettings

		/// <summary>
		/// Does nothing unless the DataContext is job settings and a handler supplies email
		/// settings whose advanced part clones to an EmailAdvancedSettingsModel.
		/// </summary>
		private void EditEmailAdvancedSettings()
		{
			var model = this.DataContext as BaseJobSettingsModel;
			if (model != null)
			{
				var copyEmailSettings = this.RaiseGetterEmailSettings(model)?.EmailAdvancedSettings.Clone() as EmailAdvancedSettingsModel;

				if (copyEmailSettings != null)
				{
					{
						var window = new EmailAdvancedSetting
						{
							Owner = Window.GetWindow(this),
							DataContext = copyEmailSettings,
						};
						bool? mr;
						// The result is captured inside the using block, so the window is disposed
						// before the setter event is raised.
						using (window)
						{
							mr = window.ShowDialog();
						}
						// Only OK (true) hands the edited copy to the setter; false or null
						// discards it.
						if (mr == true)
						{
							this.RaiseSetterEmailAdvancedSettings(model, copyEmailSettings);
						}
					}
				}
			}
		}

		#endregion

		#region Events

		#region EmailInfoSettings

		/// <summary>
		/// While the server type is Undefined, the editor is blocked and a warning names the job
		/// instead.
		/// </summary>
		private void EmailNotificationSettingsOnClick(object sender, RoutedEventArgs e)
		{
			var model = this.DataContext as BaseJobSettingsModel;
			if (model != null)
			{
				if (model.JobCredentials.ServerType.Value == global::Tortevik.SqlServerMeta.ServerType.Undefined)
				{
					MessageBox.Show(Resource.Exc_NoSqlConnectionMessage, model.JobName, MessageBoxButton.OK, MessageBoxImage.Warning);
				}
				else
				{
					this.EditEmailAdvancedSettings();
				}
			}
		}

		/// <summary>
		/// Opens the editor only when the getter reports email as enabled and the current advanced
		/// settings fail validation, which pushes the user to complete them. Other clicks do
		/// nothing here.
		/// </summary>
		private void EmailNotificationEnabledCheckBoxOnClick(object sender, RoutedEventArgs e)
		{
			var model = this.DataContext as BaseJobSettingsModel;
			if (model != null)
			{
				var emailSettings = this.RaiseGetterEmailSettings(model);
				if (emailSettings != null && emailSettings.IsEnabled && !emailSettings.EmailAdvancedSettings.IsModelValid)
				{
					this.EditEmailAdvancedSettings();
				}
			}
		}

		/// <summary>
		/// Reverts the check and warns only in Edit view status with an Undefined server type; in
		/// any other state the check stays.
		/// </summary>
		private void EmailConfirmationEnabledCheckBox_OnChecked(object sender, RoutedEventArgs e)
		{
			var checkBox = sender as CheckBox;
			if (checkBox.IsChecked == true)
			{
				var model = this.DataContext as BaseJobSettingsModel;
				if (model != null && model.JobCredentials.ServerType.Value == global::Tortevik.SqlServerMeta.ServerType.Undefined && model.ViewStatus.Value == ViewStatus.Edit)
				{
					checkBox.IsChecked = false;
					MessageBox.Show(Resource.Exc_NoSqlConnectionMessage, model.JobName, MessageBoxButton.OK, MessageBoxImage.Warning);
				}
			}
		}

		#endregion

		#region NotificationChannel

		/// <summary>
		/// The checkbox works as a toggle for its menu. Placement is set before opening so the menu
		/// drops below the box, and unchecking closes it.
		/// </summary>
		private void SelectNewNotificationChannelButton_Click(object sender, RoutedEventArgs e)
		{
			var checkBox = sender as CheckBox;

			if (checkBox.ContextMenu != null)
			{
				if (checkBox.IsChecked == true)
				{
					checkBox.ContextMenu.PlacementTarget = checkBox;
					checkBox.ContextMenu.Placement = PlacementMode.Bottom;
				}
				checkBox.ContextMenu.IsOpen = checkBox.IsChecked == true;
			}
		}

		/// <summary>
		/// Moves the AfterExecute subscription from the old type model to the new one, so only the
		/// current model calls back and the old one is not left holding this control.
		/// </summary>
		private void SelectNewNotificationChannelButton_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			var oldValue = e.OldValue as NotificationChannelTypesModel;
			if (oldValue != null)
			{
				this.DropNotificationChannelTypesModel(oldValue);
			}

			var newValue = e.NewValue as NotificationChannelTypesModel;
			if (newValue != null)
			{
				this.SetNotificationChannelTypesModel(newValue);
			}
		}

		/// <summary>
		/// Paired with Unloaded so the Closed handler is attached only while the button is loaded
		/// and is not added twice across reloads.
		/// </summary>
		private void SelectNewNotificationChannelButton_Loaded(object sender, RoutedEventArgs e)
		{
			var contextMenu = (sender as FrameworkElement).ContextMenu;
			if (contextMenu != null)
			{
				contextMenu.Closed += this.SelectNewNotificationChannelContextMenu_Closed;
			}
		}

		private void SelectNewNotificationChannelButton_Unloaded(object sender, RoutedEventArgs e)
		{
			var contextMenu = (sender as FrameworkElement).ContextMenu;
			if (contextMenu != null)
			{
				contextMenu.Closed -= this.SelectNewNotificationChannelContextMenu_Closed;
			}
		}

		private void SetNotificationChannelTypesModel(NotificationChannelTypesModel model)
		{
			model.SelectNotificationChannelTypeCommand.AfterExecute += this.SelectNotificationChannelTypeCommand_AfterExecute;
		}

		private void DropNotificationChannelTypesModel(NotificationChannelTypesModel model)
		{
			model.SelectNotificationChannelTypeCommand.AfterExecute -= this.SelectNotificationChannelTypeCommand_AfterExecute;
		}

		/// <summary>
		/// Cancelled command runs are ignored.
		/// </summary>
		private void SelectNotificationChannelTypeCommand_AfterExecute(object sender, CommandEventArgs e)
		{
			if (!e.IsCancelled)
			{
				var param = e.Parameter as NotificationChannelTypeItemModel;
				this.SelectNotificationChannelTypeControl_OnNotificationChannelSelected(this, param);
			}
		}

		/// <summary>
		/// For an unavailable feature, this shows a Yes/No prompt naming the channel type, the
		/// minimum license type and the product name. Yes navigates to a URI built by
		/// String2ToUriConverter from the purchase URL and Links.UtmNotificationChannelsLicense.
		/// For an available feature, it creates a new channel tied to the job info, with settings
		/// for the chosen type, and adds it to the job only if the window returns true.
		/// </summary>
		private void SelectNotificationChannelTypeControl_OnNotificationChannelSelected(object sender, NotificationChannelTypeItemModel notificationChannelType)
		{
			var jobSettings = this.DataContext as BaseJobSettingsModel;

			if (jobSettings != null)
			{
				if (!notificationChannelType.Feature.IsAvailable)
				{
					var productName = AppModel.Instance.ProductProvider.ProductInfo.ProductName;
					var message1 = string.Format(
						Resource.Ui_UpgradeByReasonMessage1,
						string.Format(
							Resource.Ui_NotificationChannelDisabledByLicenseInfo3,
							notificationChannelType.NotificationChannelType,
							notificationChannelType.Feature.MinLicenseType,
							productName));
					var owner = Window.GetWindow(this);
					// Yes is the default button.
					var result = MessageBox.Show(owner, message1, owner.Title, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes);
					if (result == MessageBoxResult.Yes)
					{
						var uri = new String2ToUriConverter().Convert(new[] { AppModel.Instance.LicenseState.EndPoints.PurchaseLicenseUrl, Links.UtmNotificationChannelsLicense }, typeof(Uri), null, Thread.CurrentThread.CurrentCulture);
						AppModel.Instance.Ads.RequestNavigateCommand.ExecuteAsync(uri);
					}
					return;
				}
				else
				{
					var notificationChannelInfo = new JobNotificationChannelItemModel(jobSettings.JobInfo);
					notificationChannelInfo.Settings = NotificationChannelSettingsModel.Create(notificationChannelInfo, notificationChannelType.NotificationChannelType.Value);

					var form = new NotificationChannelSettingsWindow
					{
						Owner = Window.GetWindow(this),
						DataContext = notificationChannelInfo
					};
					var mr = form.ShowDialog();
					if (mr == true)
					{
						jobSettings.JobInfo.NotificationChannels.JobNotificationChannels.Add(notificationChannelInfo);
					}
				}
			}

		}

		/// <summary>
		/// Unchecks the toggle however the menu closed, for example by picking an item or clicking
		/// away, so the box matches the menu state.
		/// </summary>
		private void SelectNewNotificationChannelContextMenu_Closed(object sender, RoutedEventArgs e)
		{
			var contextMenu = sender as ContextMenu;

			var checkBox = contextMenu.PlacementTarget as CheckBox;
			if (checkBox != null)
			{
				checkBox.IsChecked = false;
			}
		}

		private void OpenNotificationChannelSettingsCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// Limits execution to channel items, which the Executed handler relies on when it
			// casts the parameter.
			e.CanExecute = e.Parameter is JobNotificationChannelItemModel;
		}

		private void OpenNotificationChannelSettingsCommand_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			var notificationChannelInfo = e.Parameter as JobNotificationChannelItemModel;

			// Edits happen on a clone; Load copies them into the original only when the window
			// returns true.
			var copy = notificationChannelInfo.Clone();
			var form = new NotificationChannelSettingsWindow
			{
				Owner = Window.GetWindow(this),
				DataContext = copy
			};
			var mr = form.ShowDialog();
			if (mr == true)
			{
				notificationChannelInfo.Load(copy);
			}
		}

		#endregion

		#endregion
	}
}
