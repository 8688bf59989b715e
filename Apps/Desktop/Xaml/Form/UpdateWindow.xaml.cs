using System;
using System.Threading.Tasks;
using System.Windows;
using Net.Tortevik.PRINORA.Context.Model.CommonSettings;

namespace Net.Tortevik.SQLBackupAndFTP.Form
{
	public partial class UpdateWindow : Window
	{
		public UpdateWindow()
		{
			InitializeComponent();
		}

		private void UpdateWindow_OnLoaded(object sender, RoutedEventArgs e)
		{
			if (DataContext is UpdateCheckModel model)
			{
				// The check runs off the UI thread. Only a failure is reported, and it goes
				// through the Dispatcher because the continuation runs on a pool thread.
				Task.Run(() => model.CheckUpdateCommand.Execute(null)).ContinueWith(t => Dispatcher.Invoke(() =>
						MessageBox.Show(this, t.Exception.GetBaseException().Message, Title, MessageBoxButton.OK, MessageBoxImage.Error)),
					TaskContinuationOptions.OnlyOnFaulted);
			}
		}

		private void UpdateButton_OnClick(object sender, RoutedEventArgs e)
		{
			try
			{
				(DataContext as UpdateCheckModel)?.UpdateNowCommand.Execute(true);
				// The window closes only when the update command returns without throwing.
				Close();
			}
			catch (Exception ex)
			{
				MessageBox.Show(this, ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}
	}
}
