/*
 * Code-behind for a backup job's SQL options panel with two dialog editors, both reading a
 * BackupJobSettingsModel DataContext. Each editor edits a clone and replaces the job's model only
 * when the dialog returns true. Accepted system credentials are then saved through the credentials
 * model's command. Accepted SQL options cause a reschedule when the copy-only flag has changed.
 */
using System.Windows;
using System.Windows.Controls;
using Net.Tortevik.PRINORA.Context.Model.Job;
using Net.Tortevik.PRINORA.Context.Model.Job.JobInfo;
using Net.Tortevik.PRINORA.Context.Model.Job.JobInfo.BackupOption;
using Net.Tortevik.PRINORA.Context.Model.JobCredentials;
using Net.Tortevik.SQLBackupAndFTP.Form;
using Net.Tortevik.SQLBackupAndFTP.Form.BackupAdvancedOption;

namespace Net.Tortevik.SQLBackupAndFTP.Control.Job.Sql
{
  public partial class SqlJobBackupOptionsControl : UserControl
  {
    public SqlJobBackupOptionsControl()
    {
      InitializeComponent();
    }
    private void SysCredentialsButton_OnClick(object sender, RoutedEventArgs e)
    {
      if (!(DataContext is BackupJobSettingsModel jobModel)) return;

      if (!(jobModel.SystemCredentials.Clone() is SystemCredentialsModel systemCredentialsModel)) return;

      SystemCredentialsWindow dialog = new SystemCredentialsWindow
      {
        Owner = Window.GetWindow(this),
        DataContext = systemCredentialsModel
      };

      bool? r = dialog.ShowDialog();

      if (r != true) return;

      jobModel.SystemCredentials = systemCredentialsModel;
      // Runs after the assignment, with the job model as its parameter, so the save works on the
      // job that already holds the new credentials.
      systemCredentialsModel.SaveJobSystemCredentialsCommand.Execute(jobModel);
    }
    private void MoreSqlSettingsOnClick(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
    {
      BackupJobSettingsModel jobModel = DataContext as BackupJobSettingsModel;

      JobInfoModel jobInfo = jobModel.JobInfo;
      // Throws InvalidOperationException when JobInfo is null or its BackupOptions is not a
      // LocalSqlBackupOptionsModel.
      LocalSqlBackupOptionsModel options = jobInfo?.BackupOptions as LocalSqlBackupOptionsModel
                                           ?? throw new System.InvalidOperationException("Backup options is null.");

      LocalSqlBackupOptionsModel model = (LocalSqlBackupOptionsModel)options.Clone();

      SqlAdvancedOptionsWindow dialog = new SqlAdvancedOptionsWindow
      {
        DataContext = model,
        Owner = Window.GetWindow(this)
      };

      bool? r = dialog.ShowDialog();

      if (r != true) return;

      // Read from the old options object before it is replaced, so the old flag can be compared
      // with the edited copy.
      bool oldIsCopyOnly = options.IsCopyOnly;
      jobInfo.BackupOptions = model;

      // Only a change of the copy-only flag reschedules; switching it from off to on reschedules,
      // while edits to other options do not.
      if (model.IsCopyOnly != oldIsCopyOnly)
      {
        jobModel.ScheduleInfo.RescheduleCommand.Execute(null);
      }
    }
  }
}
