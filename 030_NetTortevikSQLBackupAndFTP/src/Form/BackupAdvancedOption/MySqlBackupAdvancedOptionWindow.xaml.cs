/*
 * Code-behind for a WPF dialog of MySQL backup options: the constructor loads the XAML, the save
 * button closes the dialog with a true result, and a collection-view filter removes the
 * SqlType.Without entry from the export type list.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Net.Tortevik.PRINORA.Context.Model.Common;
using Net.Tortevik.PRINORA.Context.Model.Job.JobInfo.BackupOption.Enum;

namespace Net.Tortevik.SQLBackupAndFTP.Form.BackupAdvancedOption
{
    /// <summary>
    /// Логика взаимодействия для MySqlBackupAdvancedOptionWindow.xaml
    /// </summary>
    public partial class MySqlBackupAdvancedOptionWindow
    {
        public MySqlBackupAdvancedOptionWindow()
        {
            this.InitializeComponent();
        }

        private void SaveAndCloseButtonClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        /// <summary>
        /// Не показываем в списке вариант Without
        /// </summary>
        private void ExportType_OnFilter(object sender, FilterEventArgs e)
        {
            // The direct cast throws if the filtered source holds anything other than
            // EnumModel<SqlType> items.
            var item = (EnumModel<SqlType>)e.Item;
            e.Accepted = item.Value != SqlType.Without;
        }
    }
}
