using System;
using System.Windows;
using System.Windows.Input;
using Net.Tortevik.PRINORA.Context.Model.CommonSettings;
using Net.Tortevik.SQLBackupAndFTP.Form.Tools;

namespace Net.Tortevik.SQLBackupAndFTP.Form
{
	public partial class LicenseWindow : Window, IDisposable
	{
		public LicenseWindow()
		{
			InitializeComponent();
		}

		private void ActivateButton_OnClick(object sender, RoutedEventArgs e)
		{
			Run((DataContext as LicenseStateModel)?.ActivateLicenseKeyCommand);
		}

		private void RemoveButton_OnClick(object sender, RoutedEventArgs e)
		{
			Run((DataContext as LicenseStateModel)?.RemoveLicenseCommand);
		}

		private void Run(ICommand command)
		{
			try
			{
				// A command that is null or not allowed is skipped. Any failure is shown in a
				// message box instead of thrown.
				if (command != null && command.CanExecute(null))
				{
					command.Execute(null);
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(this, ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		public void Dispose()
		{
			// Dropping DataContext lets the bindings release the model.
			DataContext = null;
		}
	}
}
