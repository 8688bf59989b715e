using System.Windows;
using System.Windows.Input;
using DorneDex.App.Context.Model.Connection.SSH;

namespace DorneDex.App.Config.Forms.Connections
{
	/// <summary>
	/// Edits the SSH tunnel settings of a connection (a copy: the caller takes them back when the
	/// window closes with OK). OK only while the settings are valid.
	/// </summary>
	public partial class SSHTunnelEditWindow : Window
	{
		public SSHTunnelEditWindow()
		{
			InitializeComponent();
		}

		private void OkCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = e.Parameter is SSHTunnelSettingsModel settings && settings.IsValid;
		}

		private void OkCommand_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			DialogResult = true;
		}
	}
}
