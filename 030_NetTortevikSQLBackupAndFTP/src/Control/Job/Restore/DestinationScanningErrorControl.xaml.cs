/*
 * Code-behind for a WPF user control with one button click handler. The handler takes the restore
 * source's error message from its RestoreJobSettingsModel DataContext and shows it in a modal
 * warning dialog owned by the enclosing window.
 */
using System.Windows;
using System.Windows.Controls;
using Net.Tortevik.PRINORA.Context.Model.Job;
using Net.Tortevik.PRINORA.Context.Model.Job.Restore;
using Net.Tortevik.SQLBackupAndFTP.Form.SimpleForm;

namespace Net.Tortevik.SQLBackupAndFTP.Control.Job.Restore
{
  public partial class DestinationScanningErrorControl : UserControl
  {
    public DestinationScanningErrorControl()
    {
      InitializeComponent();
    }
    private void ShowFileSourceErrorButton_Click(object sender, RoutedEventArgs e)
    {
      if (!(this.DataContext is RestoreJobSettingsModel jobModel)) return;
      // Nothing opens when the message is null or empty, so a blank warning dialog never appears.
      if (string.IsNullOrEmpty(jobModel?.JobInfo.RestoreSource.ErrorMessage)) return;

      TextMessageWindow dialog = new TextMessageWindow
      {
        Owner = Window.GetWindow(this),
        MessageIcon = IconType.Warning,
        Message = jobModel.JobInfo.RestoreSource.ErrorMessage
      };

      dialog.ShowDialog();
    }
  }
}
