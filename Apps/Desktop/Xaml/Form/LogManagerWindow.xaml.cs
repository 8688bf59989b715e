using System;
using System.Windows;
using Net.Tortevik.PRINORA.Context.Model;
using Net.Tortevik.PRINORA.Context.Model.Common;
using PRINORA.Channel.Contract.DataContract.AdvancedLog;

namespace Net.Tortevik.SQLBackupAndFTP.Form
{
	/// <summary>The service's advanced log, read from and saved to the service.</summary>
	public partial class LogManagerWindow : Window, IDisposable
	{
		private AdvancedLogInfo _info;

		public LogManagerWindow()
		{
			InitializeComponent();
		}

		private void LogManagerWindow_OnLoaded(object sender, RoutedEventArgs e)
		{
			Call(() => Show(AppModel.Instance.AppController.ChannelHandler.RunF(s => s.LoadAdvancedLogInfo()).GetValueOrThrow()));
		}

		private void Show(AdvancedLogInfo info)
		{
			// A null reply becomes an empty info, so Save always has an object to fill.
			_info = info ?? new AdvancedLogInfo();
			ActiveCheckBox.IsChecked = _info.IsActive;
			PathTextBlock.Text = _info.PathOfLog;
		}

		private void SaveButton_OnClick(object sender, RoutedEventArgs e)
		{
			Call(() =>
			{
				// Only IsActive changes; the rest of the loaded info goes back as it was. The
				// service's reply is shown.
				var info = _info ?? new AdvancedLogInfo();
				info.IsActive = ActiveCheckBox.IsChecked == true;
				Show(AppModel.Instance.AppController.ChannelHandler.RunF(s => s.SaveAdvancedLogInfo(info)).GetValueOrThrow());
			});
		}

		private void SendButton_OnClick(object sender, RoutedEventArgs e)
		{
			Call(() => AppModel.Instance.AppController.ChannelHandler.RunF(s => s.SendAdvancedLogToDeveloper()).GetValueOrThrow());
		}

		private void ClearButton_OnClick(object sender, RoutedEventArgs e)
		{
			Call(() => AppModel.Instance.AppController.ChannelHandler.RunF(s => s.ClearAdvancedLogFiles()).GetValueOrThrow());
		}

		/// <summary>
		/// Every service call here reports failure in a message box and leaves the window open.
		/// </summary>
		private void Call(Action action)
		{
			try
			{
				action();
			}
			catch (Exception ex)
			{
				MessageBox.Show(this, ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		public void Dispose()
		{
			_info = null;
		}
	}
}
