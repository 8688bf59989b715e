using System.Windows;
using Net.Tortevik.PRINORA.Context.Model.Destination;

namespace Net.Tortevik.SQLBackupAndFTP.Form.Destination
{
	public partial class RequestFingerprintWindow : Window
	{
		public RequestFingerprintWindow()
		{
			InitializeComponent();
		}

		/// <summary>
		/// The fingerprint is requested as soon as the window shows. Without a
		/// RequestFingerprintModel context, nothing happens.
		/// </summary>
		private void RequestFingerprintWindow_OnLoaded(object sender, RoutedEventArgs e)
		{
			(DataContext as RequestFingerprintModel)?.RequestCommand.Execute(null);
		}

		private void OkButton_OnClick(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
		}
	}
}
