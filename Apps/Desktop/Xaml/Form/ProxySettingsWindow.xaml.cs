using System;
using System.Windows;
using Net.Tortevik.PRINORA.Context.Model;
using Net.Tortevik.PRINORA.Context.Model.Common;
using PRINORA.Channel.Contract.DataContract.Proxy;

namespace Net.Tortevik.SQLBackupAndFTP.Form
{
	/// <summary>The web proxy the service uses: tested and saved through the service.</summary>
	public partial class ProxySettingsWindow : Window, IDisposable
	{
		public ProxySettingsWindow()
		{
			InitializeComponent();
		}

		private WebProxySettingsInfo ReadWebProxy()
		{
			return new WebProxySettingsInfo
			{
				Enabled = EnabledCheckBox.IsChecked == true,
				Address = AddressTextBox.Text.Trim(),
				UseDefaultCredentials = DefaultCredentialsCheckBox.IsChecked == true,
				UserName = UserNameTextBox.Text,
				Password = PasswordBox.Password,
				Bypass = BypassCheckBox.IsChecked == true
			};
		}

		private void TestButton_OnClick(object sender, RoutedEventArgs e)
		{
			// Values are read from the controls before the call. The test uses what is on screen,
			// not what was saved.
			var web = ReadWebProxy();
			var expect = Expect100ContinueCheckBox.IsChecked == true;
			Call(() =>
			{
				AppModel.Instance.AppController.ChannelHandler.RunF(s => s.TestWebProxySettings(web, expect)).GetValueOrThrow();
				MessageBox.Show(this, "The proxy works.", Title, MessageBoxButton.OK, MessageBoxImage.Information);
			});
		}

		private void SaveButton_OnClick(object sender, RoutedEventArgs e)
		{
			var info = new ProxySettingsInfo { WebProxySettingsInfo = ReadWebProxy(), Expect100Continue = Expect100ContinueCheckBox.IsChecked == true };
			Call(() =>
			{
				AppModel.Instance.AppController.ChannelHandler.RunF(s => s.SaveProxySettings(info)).GetValueOrThrow();
				// The window closes only when the save succeeded; a failure shows its message
				// instead.
				DialogResult = true;
			});
		}

		/// <summary>
		/// Failures are shown in a message box rather than thrown.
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
			// Clears the typed password from the box when the window is disposed.
			PasswordBox.Clear();
		}
	}
}
