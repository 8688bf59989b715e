/*
 * Lets the user edit the renaming settings of a job's single restore item in a modal dialog, then
 * reports the outcome through an event. The click handler clones RestoreSingleInfo and gives the
 * copy to the dialog. Only an accepted dialog copies IsUseRenaming and RenameTo back, so a
 * cancelled one leaves the bound model untouched.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Net.Tortevik.PRINORA.Context.Events;
using Net.Tortevik.PRINORA.Context.Model.Job;
using Net.Tortevik.PRINORA.Context.Model.Job.Restore;
using Net.Tortevik.PRINORA.Context.Model.Job.Restore.RestoreSingle;
using Net.Tortevik.SQLBackupAndFTP.Form.SimpleForm;

namespace Net.Tortevik.SQLBackupAndFTP.Control.Job.Restore
{
  public partial class JobRestoreItemControl : UserControl
  {
    public JobRestoreItemControl()
    {
      InitializeComponent();
    }
    public event EventHandler<Action2EventArgs<bool?, IObjectRestoreWithRenaming>> AdvancedSettingsDialogClosed;
    private void RaiseAdvancedSettingsDialogClosed(bool? mr, IObjectRestoreWithRenaming model)
    {
      AdvancedSettingsDialogClosed?.Invoke(this, new Action2EventArgs<bool?, IObjectRestoreWithRenaming>(mr, model));
    }
    private void ItemAdvancedSettingsButton_OnClick(object sender, RoutedEventArgs e)
    {
      if (!(sender is Button button)) return;
      if (!(button.DataContext is RestoreJobSettingsModel jobModel)) return;

      RestoreSingleDataModel model = jobModel.JobInfo.RestoreSingleInfo;
      RestoreSingleDataModel restoreItem = model.Clone() as RestoreSingleDataModel;

      bool? mr = new RestoreItemAdvancedSettingsForm
      {
        Owner = Window.GetWindow(this),
        DataContext = restoreItem
      }.ShowDialog();

      // ShowDialog yields true only on acceptance, so both false and null discard the clone's
      // edits.
      if (mr == true)
      {
        model.IsUseRenaming = restoreItem.IsUseRenaming;
        model.RenameTo = restoreItem.RenameTo;
      }

      // Raised even after cancel, so handlers must check the result value before treating the
      // model as changed.
      RaiseAdvancedSettingsDialogClosed(mr, model);
    }
  }
}
