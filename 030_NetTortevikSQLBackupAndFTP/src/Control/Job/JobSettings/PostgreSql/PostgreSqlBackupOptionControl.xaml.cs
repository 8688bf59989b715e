/*
 * The PostgreSQL counterpart of the job settings pane: from a BackupJobSettingsModel DataContext
 * it edits the job's run-as credentials and its PostgreSQL backup options in modal windows. Both
 * handlers work on clones and commit only on a true dialog result. The credentials are then saved
 * by SaveJobSystemCredentialsCommand with the job model, while the options are only reassigned on
 * JobInfo.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Net.Tortevik.PRINORA.Context.Model.Job;
using Net.Tortevik.PRINORA.Context.Model.Job.JobInfo;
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
            // A null clone, whether from another DataContext type or from missing credentials,
            // skips the dialog entirely.
            SystemCredentialsModel systemCredentials = model?.SystemCredentials?.Clone() as SystemCredentialsModel;

            if (systemCredentials != null)
            {
                bool? mr = new SystemCredentialsWindow()
                {
                    Owner = Window.GetWindow(this),
                    DataContext = systemCredentials

                }.ShowDialog();

                // ShowDialog gives false or null when the window is cancelled or closed, and
                // neither commits.
                if (mr == true)
                {
                    model.SystemCredentials = systemCredentials;
                    systemCredentials.SaveJobSystemCredentialsCommand.Execute(model);
                }
            }
        }

        private void MorePostgreSqlBackupOptionClick(object sender, RequestNavigateEventArgs e)
        {
            PostgreSqlAdvancedOptionWindow1 window = new PostgreSqlAdvancedOptionWindow1();

            // Null unless the DataContext is a settings model with job info; that case throws just
            // below.
            JobInfoModel jobInfo = (DataContext as BackupJobSettingsModel)?.JobInfo;

            // As MySQL's options link: the options are cloned so that a cancel leaves the job untouched.
            PostgreSqlBackupOptionsModel backupOption = (jobInfo?.BackupOptions as PostgreSqlBackupOptionsModel ??
                                                        throw new InvalidOperationException("Backup option is null")).Clone() as PostgreSqlBackupOptionsModel;

            window.DataContext = backupOption;
            window.Owner = Window.GetWindow(this);

            bool? mr = window.ShowDialog();

            if (mr == true)
            {
                // Reached only after the throw check, so jobInfo is non-null; the new options
                // object replaces the old one without being saved here.
                jobInfo.BackupOptions = backupOption;
            }
        }
    }
}
