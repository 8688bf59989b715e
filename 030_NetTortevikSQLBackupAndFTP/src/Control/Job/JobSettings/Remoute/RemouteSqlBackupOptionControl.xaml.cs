using System.Windows;
using System.Windows.Controls;
using Net.Tortevik.PRINORA.Context.Model.Job;
using Net.Tortevik.PRINORA.Context.Model.JobCredentials;
using Net.Tortevik.SQLBackupAndFTP.Form;

namespace Net.Tortevik.SQLBackupAndFTP.Control.Job.JobSettings.Remoute
{
    /// <summary>
    /// Логика взаимодействия для RemouteSqlBackupOptionControl.xaml
    /// </summary>
    public partial class RemouteSqlBackupOptionControl : UserControl
    {
        public RemouteSqlBackupOptionControl()
        {
            InitializeComponent();
        }

        private void SysCredentialsOnClick(object sender, RoutedEventArgs e)
        {
            // As MySQL's and PostgreSQL's "Run the job as...": the window edits a copy, which
            // replaces the job's account and is saved on OK.
            BackupJobSettingsModel model = DataContext as BackupJobSettingsModel;
            SystemCredentialsModel systemCredentials = model?.SystemCredentials?.Clone() as SystemCredentialsModel;

            if (systemCredentials != null)
            {
                bool? mr = new SystemCredentialsWindow()
                {
                    Owner = Window.GetWindow(this),
                    DataContext = systemCredentials

                }.ShowDialog();

                if (mr == true)
                {
                    model.SystemCredentials = systemCredentials;
                    systemCredentials.SaveJobSystemCredentialsCommand.Execute(model);
                }
            }
        }
    }
}
