/*
 * Code-behind for a WPF PostgreSQL options dialog; saving just closes the window with a true
 * result.
 */
using System.Windows;

namespace Net.Tortevik.SQLBackupAndFTP.Form.BackupAdvancedOption
{
    /// <summary>
    /// Логика взаимодействия для PostgreSqlAdvancedOptionWindow1.xaml
    /// </summary>
    public partial class PostgreSqlAdvancedOptionWindow1
    {
        public PostgreSqlAdvancedOptionWindow1()
        {
            this.InitializeComponent();
        }

        private void SaveAndCloseButtonClick(object sender, RoutedEventArgs e)
        {
            // Nothing is validated or copied here, so the caller reads the edited values after
            // ShowDialog returns true.
            this.DialogResult = true;
        }
    }
}
