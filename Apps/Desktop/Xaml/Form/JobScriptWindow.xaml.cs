using System.Windows;
using System.Windows.Controls;

namespace Net.Tortevik.SQLBackupAndFTP.Form
{
	public partial class JobScriptWindow : Window
	{
		public JobScriptWindow()
		{
			InitializeComponent();
		}

		private void OkButton_OnClick(object sender, RoutedEventArgs e)
		{
			ScriptTextBox.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
			DialogResult = true;
		}
	}
}
