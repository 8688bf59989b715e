/*
 * Code-behind for a WPF options dialog whose only logic is closing it with a positive result on
 * save.
 */
using System.Windows;

namespace Net.Tortevik.SQLBackupAndFTP.Form.BackupAdvancedOption
{
    /// <summary>
    /// Логика взаимодействия для PhpMyAdvancedOptionWindow.xaml
    /// </summary>
    public partial class PhpMyAdvancedOptionWindow
    {
        public PhpMyAdvancedOptionWindow()
        {
            this.InitializeComponent();
        }

        private void SaveAndClose(object sender, RoutedEventArgs e)
        {
            // A window opened with ShowDialog closes when this is set, and that call returns true.
            this.DialogResult = true;
        }
    }
}
