using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Net.Tortevik.PRINORA.Context.Model.Job;
using Net.Tortevik.PRINORA.Context.Model.Job.JobInfo.BackupOption;
using Net.Tortevik.PRINORA.Context.Model.JobCredentials;
using Net.Tortevik.SQLBackupAndFTP.Form;
using Net.Tortevik.SQLBackupAndFTP.Form.BackupAdvancedOption;

namespace Net.Tortevik.SQLBackupAndFTP.Control.Job.JobSettings.PostgreSql
{
    /// <summary>
    /// Логика взаимодействия для PostgreSqlBackupOptionControl.xaml
    /// </summary>
    public partial class PostgreSqlBackupOptionControl : UserControl
    {
        public PostgreSqlBackupOptionControl()
        {
            InitializeComponent();
        }

        private void SysCredentialsButton_OnClick(object sender, RoutedEventArgs e)
        {
            BackupJobSettingsModel model = DataContext as BackupJobSettingsModel;
            // A missing model or credentials object skips the dialog entirely; the clone keeps
            // edits away from the job until they are confirmed.
            SystemCredentialsModel systemCredentials = model?.SystemCredentials.Clone() as SystemCredentialsModel;

            if (systemCredentials != null)
            {
                bool? mr = new SystemCredentialsWindow()
                {
                    Owner = Window.GetWindow(this),
                    DataContext = systemCredentials

                }.ShowDialog();

                if (mr == true)
                {
                    // The edited copy replaces the job's credentials before the save command runs,
                    // and the command receives the whole job model.
                    model.SystemCredentials = systemCredentials;
                    systemCredentials.SaveJobSystemCredentialsCommand.Execute(model);
                }
            }
        }

        /// <summary>
        /// The advanced PostgreSQL options link has no action.
        /// </summary>
        private void MorePostgreSqlBackupOptionClick(object sender, RequestNavigateEventArgs e)
        {
        }
    }
}
