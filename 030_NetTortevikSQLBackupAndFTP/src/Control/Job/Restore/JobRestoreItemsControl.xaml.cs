/*
 * Code-behind for an editable list of restore items bound to a RestoreJobSettingsModel. Adding and
 * removing change the job's RestoreItems collection through the control's own DataContext. Source
 * selection and renaming act on the item model taken from the sender's DataContext. Wrong
 * DataContext types in the add and remove handlers are logged as errors and otherwise ignored.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Net.Tortevik.PRINORA.Context.Model.Job;
using Net.Tortevik.PRINORA.Context.Model.Job.Restore;
using Net.Tortevik.PRINORA.Context.Model.Job.Restore.RestoreItems;
using Net.Tortevik.SQLBackupAndFTP.Form.SimpleForm;
using NLog;

namespace Net.Tortevik.SQLBackupAndFTP.Control.Job.Restore
{
  public partial class JobRestoreItemsControl : UserControl
  {
    /// <summary>
    /// Calls GetCurrentClassLogger on every access instead of caching the logger in a field.
    /// </summary>
    private static Logger Log => LogManager.GetCurrentClassLogger();

    public JobRestoreItemsControl()
    {
      InitializeComponent();
    }
    private void DbNameComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      if ((sender as FrameworkElement)?.DataContext is RestoreObjectItemDbModel itemModel)
      {
        RestoreObjectSourceModel newItem = e.AddedItems.Cast<RestoreObjectSourceModel>().FirstOrDefault();
        // Skips selection changes that only removed an item, such as clearing the combo box.
        if (newItem != null)
        {
          RestoreObjectPointDataModel oldRestorePoint = itemModel.RestoreObjectPoint;
          // Looks the object up by name in the chosen source's own RestoreObjects list; if no
          // object matches, the restore point ends up null.
          RestoreObjectSourceModel targetItem = newItem.RestoreItemsModel.RestoreSource.RestoreObjects
            .Where(p => p.ObjectName == newItem.ObjectName).FirstOrDefault();

          RestoreObjectPointDataModel selectedRestorePoint = null;

          // If the old point was stamped T and the new object has a point at T, that point is
          // kept; if it has none, the point becomes null and the latest point is not used instead.
          if (oldRestorePoint != null && targetItem != null)
          {
            selectedRestorePoint = targetItem.RestorePoints
              .Where(p => p.TimeStamp == oldRestorePoint.TimeStamp)
              .FirstOrDefault();
          }
          else if (targetItem != null)
          {
            // Without a previous point, the point marked IsLast is chosen.
            selectedRestorePoint = targetItem.RestorePoints
              .Where(p => p.IsLast)
              .FirstOrDefault();
          }

          itemModel.RestoreObjectPoint = selectedRestorePoint;
        }
      }
    }
    private void ItemAdvancedSettingsButton_OnClick(object sender, RoutedEventArgs e)
    {
      if (!(sender is Button button)) return;
      if (!(button.DataContext is RestoreObjectItemDbModel model)) return;

      var restoreItem = (RestoreObjectItemDbModel)model.Clone();

      // When renaming is off, the rename field in the dialog is filled with the current object
      // name.
      if (!restoreItem.IsUseRenaming)
      {
        restoreItem.RenameTo = restoreItem.ObjectName;
      }

      bool? mr = new RestoreItemAdvancedSettingsForm
      {
        Owner = Window.GetWindow(this),
        DataContext = restoreItem
      }.ShowDialog();

      if (mr == true)
      {
        // Renaming stays on only when the name really changes, so renaming "Sales" to "Sales"
        // stores false.
        model.IsUseRenaming = restoreItem.IsUseRenaming
                              && restoreItem.ObjectName != restoreItem.RenameTo;
        // A null RenameTo is stored as an empty string.
        model.RenameTo = restoreItem.RenameTo ?? string.Empty;
      }
    }
    private void RemoveRestoreItemOnClick(object sender, RoutedEventArgs e)
    {
      Log.Debug("{0}. Begin.", nameof(RemoveRestoreItemOnClick));

      if (sender is FrameworkElement ownerElement)
      {
        if (ownerElement.DataContext is RestoreObjectItemBaseModel itemModel)
        {
          if (this.DataContext is RestoreJobSettingsModel jobModel)
          {
            Log.Debug("{0}. Remove item: \"{1}\".", nameof(RemoveRestoreItemOnClick), itemModel);
            jobModel.JobInfo.RestoreItems.Remove(itemModel);
          }
          else
          {
            Log.Error("{0}. Unexpected the control's DataContext type: \"{1}\".", nameof(RemoveRestoreItemOnClick), this.DataContext?.GetType().FullName);
          }
        }
        else
        {
          Log.Error("{0}. Unexpected the item's DataContext type: \"{1}\".", nameof(RemoveRestoreItemOnClick), ownerElement.DataContext?.GetType().FullName);
        }
      }

      Log.Debug("{0}. Return.", nameof(RemoveRestoreItemOnClick));
    }
    private void AddRestoreItemOnClick(object sender, RoutedEventArgs e)
    {
      Log.Debug("{0}. Begin.", nameof(AddRestoreItemOnClick));

      if (this.DataContext is RestoreJobSettingsModel jobModel)
      {
        // The new item is tied to the job's JobInfo and starts with the default
        // RestoreObjectStatus value.
        RestoreObjectItemDbModel model = new RestoreObjectItemDbModel(jobModel.JobInfo, default(RestoreObjectStatus));
        Log.Debug("{0}. Add item: \"{1}\".", nameof(AddRestoreItemOnClick), model);
        jobModel.JobInfo.RestoreItems.Add(model);
      }
      else
      {
        Log.Error("{0}. Unexpected the control's DataContext type: \"{1}\".", nameof(AddRestoreItemOnClick), this.DataContext?.GetType().FullName);
      }

      Log.Debug("{0}. Return.", nameof(AddRestoreItemOnClick));
    }
  }
}
