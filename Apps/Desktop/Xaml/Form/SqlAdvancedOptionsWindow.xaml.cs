using System.Windows;

namespace Net.Tortevik.SQLBackupAndFTP.Form
{
	/// <summary>Edits a copy of a SQL Server job's backup options; Save closes it with true (the caller takes the copy).</summary>
	public partial class SqlAdvancedOptionsWindow
	{
		public SqlAdvancedOptionsWindow()
		{
			InitializeComponent();
		}

		private void SaveAndCloseButtonClick(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
		}
	}
}
