using System.Windows;
using System.Windows.Controls;

namespace Net.Tortevik.SQLBackupAndFTP.Form
{
	public partial class JobScriptWindow : Window
	{
		public JobScriptWindow()
		{
			InitializeComponent();
			Loaded += (s, e) => ScriptEditControl.SetScriptEditFocus();
		}

		private void OkButton_OnClick(object sender, RoutedEventArgs e)
		{
			// Pushes the text into the model before closing, in case the binding updates only when
			// focus leaves.
			ScriptEditControl.ScriptTextBox.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
			DialogResult = true;
		}
	}
}
