using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.ComponentModel;
using System.Diagnostics;
using NLog;
using Net.Tortevik.PRINORA.Context.Model.Common;
using Net.Tortevik.PRINORA.Context.Model.JobCredentials;
using Net.Tortevik.PRINORA.Context.Resources;
using Net.Tortevik.SQLBackupAndFTP.Control.Common;
using Net.Tortevik.SQLBackupAndFTP.Form.Tools;
using System.Windows.Forms;
using DorneDex.App.Context.Model.Connection.Ext;
using Tortevik.SqlServerMeta;

namespace Net.Tortevik.SQLBackupAndFTP.Control.Connection
{
	/// <summary>
	/// Interaction logic for LocalPostgreSqlConnectionControl.xaml
	/// </summary>
	public partial class LocalPostgreSqlConnectionControl : System.Windows.Controls.UserControl
	{
		public LocalPostgreSqlConnectionControl()
		{
			InitializeComponent();
		}

		#region Event Handlers

		/// <summary>
		/// Unsubscribing the old model stops it pushing its password into this box and from keeping
		/// this control referenced through its event.
		/// </summary>
		private void PasswordBox_OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// When we navigate in logic tree to another tem then remove previous handler.
			var oldItem = e.OldValue as LocalPostgreSqlCredentialsModel;
			if (oldItem != null)
				oldItem.PropertyChanged -= OnSelectedItemPropertyChanged;

			// When we navigate in logic tree to another tem then add another new handler.
			var newItem = e.NewValue as LocalPostgreSqlCredentialsModel;
			if (newItem != null)
			{
				// PasswordBox.Password is not a dependency property and cannot be bound in XAML,
				// so the model and the control are synced by hand through these handlers.
				newItem.PropertyChanged += OnSelectedItemPropertyChanged;		// Only when using adding Handler to model, not in Xaml file
				// This also raises PasswordChanged, which writes the same value back; the check in
				// OnSelectedItemPropertyChanged ends the round trip.
				PasswordBox.Password = newItem.Password;						// Only one time set Password to control from Model.

				// Validate current value in model
				PasswordBoxExt.ValidatePasswordBox(PasswordBox, nameof(newItem.Password));
			}
		}

		private void PasswordBox_OnPasswordChanged(object sender, RoutedEventArgs e)
		{
			var passwordBox = sender as System.Windows.Controls.PasswordBox;
			var selectedJob = passwordBox.DataContext as LocalPostgreSqlCredentialsModel;
			if (selectedJob != null)
			{
				selectedJob.Password = passwordBox.Password;				// When user change value in control then set Model

				// Validate current value in control
				PasswordBoxExt.ValidatePasswordBox(passwordBox, nameof(selectedJob.Password));
			}
		}

		private void OnSelectedItemPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(LocalPostgreSqlCredentialsModel.Password))	// Raise only by if property is changed.
			{
				var editedItem = sender as LocalPostgreSqlCredentialsModel;
				// Setting PasswordBox.Password raises PasswordChanged, which writes the model and
				// raises PropertyChanged again; this comparison stops that echo.
				if (editedItem.Password != PasswordBox.Password)						// If password is really changed
					PasswordBox.Password = editedItem.Password;							// Only when model changed then update control.
			}
		}

		private void AdvancedSettingsHyperlink_OnRequestNavigate(object sender, RequestNavigateEventArgs e)
		{
			var items = DataContext as CredentialsModel;
			var editedItem = items.SelectedCredentialsItem as LocalPostgreSqlCredentialsModel;

			// Each click flips between default and custom advanced settings.
			editedItem.IsDefaultAdvancedSettings = !editedItem.IsDefaultAdvancedSettings;
		}

		private void PathToBinFolderButton_OnClick(object sender, RoutedEventArgs e)
		{
			var items = DataContext as CredentialsModel;
			var editedItem = items.SelectedCredentialsItem as LocalPostgreSqlCredentialsModel;

			var pathToBinFolder = editedItem.PathToBinFolder?.Trim();
			// A blank or whitespace-only path falls back to the detected install folder, which is
			// null when detection fails.
			if (string.IsNullOrEmpty(pathToBinFolder))	// No value
			{
				pathToBinFolder = GetPostgreSQLBinFolder();
			}

			var folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog
			{
				ShowNewFolderButton = false,
				Description = Resource.Ui_PathToPostgreSQLBinFolderLabel,
				SelectedPath = pathToBinFolder
			};

			var window = System.Windows.Window.GetWindow(this);
			// The wrapper makes the WPF window the owner of the WinForms dialog, keeping it modal
			// to this window.
			var dialogResult = folderBrowserDialog.ShowDialog(new Win32WindowWrapper(window));

			// On cancel the stored path stays as it was.
			if (dialogResult == System.Windows.Forms.DialogResult.OK)
			{
				editedItem.PathToBinFolder = folderBrowserDialog.SelectedPath;
			}
		}


		#endregion

		#region Utils

		/// <summary>
		/// Get path to windows folder with PostgreSQL utitils.
		/// For example. c:\Program Files\PostgreSQL\12\bin
		/// </summary>
		private static string GetPostgreSQLBinFolder()
		{
			Log.Debug($"{nameof(GetPostgreSQLBinFolder)}. Begin.");
			string result;

			// A failed lookup is logged and turned into null, so the dialog still opens.
			try
			{
				result = ServerType.PostgreSql.GetDbmsBinPath();
			}
			catch (Exception exception)
			{
				Log.Error(exception, nameof(GetPostgreSQLBinFolder));
				result = null;
			}

			Log.Debug($"{nameof(GetPostgreSQLBinFolder)}. Return: \"{result}\".");
			return result;
		}

		/// <summary>
		/// Default class logger.
		/// </summary>
		private static NLog.Logger Log
		{
			get
			{
				return LogManager.GetCurrentClassLogger();
			}
		}

		#endregion
	}
}
