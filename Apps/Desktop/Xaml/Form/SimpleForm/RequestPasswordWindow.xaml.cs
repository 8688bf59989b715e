using System.IO;
using System.Windows;

namespace Net.Tortevik.SQLBackupAndFTP.Form.SimpleForm
{
	public partial class RequestPasswordWindow : Window
	{
		public RequestPasswordWindow()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Asks the passphrase of the key file (empty: none). False when the user cancels.
		/// </summary>
		public static bool GetKeyPassword(DependencyObject owner, FileInfo keyFile, out string password)
		{
			var window = new RequestPasswordWindow { Owner = Window.GetWindow(owner) };
			window.DescriptionTextBlock.Text = "The passphrase of " + keyFile.Name + " (empty: none):";
			var result = window.ShowDialog() == true;
			password = result && window.PasswordBox.Password.Length > 0 ? window.PasswordBox.Password : null;
			return result;
		}

		private void OkButton_OnClick(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
		}
	}
}
