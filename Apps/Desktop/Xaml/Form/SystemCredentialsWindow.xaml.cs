using System.Windows;
using Net.Tortevik.PRINORA.Context.Model.JobCredentials;

namespace Net.Tortevik.SQLBackupAndFTP.Form
{
	/// <summary>
	/// Edits the Windows account a job runs under (DataContext: a copy of the job's
	/// <see cref="SystemCredentialsModel"/>); OK takes the password and closes with true when the
	/// account is complete. The caller saves it.
	/// </summary>
	public partial class SystemCredentialsWindow
	{
		public SystemCredentialsWindow()
		{
			InitializeComponent();
		}

		private SystemCredentialsModel Model => DataContext as SystemCredentialsModel;

		private void Window_OnLoaded(object sender, RoutedEventArgs e)
		{
			var model = Model;
			if (model != null)
			{
				ServiceRadioButton.IsChecked = !model.IsCustom;
				PasswordBox.Password = model.Password ?? string.Empty;
			}
		}

		private void OkButton_OnClick(object sender, RoutedEventArgs e)
		{
			var model = Model;
			if (model == null)
			{
				return;
			}
			model.Password = model.IsCustom ? PasswordBox.Password : null;
			var error = model.Error;
			if (error != null)
			{
				MessageBox.Show(this, error, Title, MessageBoxButton.OK, MessageBoxImage.Warning);
				return;
			}
			DialogResult = true;
		}
	}
}
