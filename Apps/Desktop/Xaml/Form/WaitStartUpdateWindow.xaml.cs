using System.Windows;

namespace Net.Tortevik.SQLBackupAndFTP.Form
{
	public partial class WaitStartUpdateWindow : Window
	{
		/// <summary>
		/// This window has no logic in code: everything it shows comes from its XAML.
		/// </summary>
		public WaitStartUpdateWindow()
		{
			InitializeComponent();
		}
	}
}
