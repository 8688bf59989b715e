/*
 * Handles the schedule part of a job's settings. The settings button edits a clone of the schedule
 * in BackupScheduleWindow, commits and saves it on OK, and reports every close through
 * AfterScheduleWindowClosed. Checking the enable box fetches the job's stored credentials over the
 * channel. If they are missing or invalid, it asks the host to collect them through
 * ExecSelectSqlServerDialog. It then shows or hides a hint and refreshes the hint polygon.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Threading;
using Net.Tortevik.PRINORA.Context.Events;
using Net.Tortevik.PRINORA.Context.Model;
using Net.Tortevik.PRINORA.Context.Model.Job;
using Net.Tortevik.PRINORA.Context.Model.Job.Schedule;
using Net.Tortevik.PRINORA.Context.Model.JobCredentials;
using Net.Tortevik.PRINORA.Context.Model.JobCredentials.Ext;
using Net.Tortevik.SQLBackupAndFTP.Form;
using PRINORA.Channel.Contract.Tools;

namespace Net.Tortevik.SQLBackupAndFTP.Control.Job.Sql
{
    /// <summary>
    /// Логика взаимодействия для SqlJobScheduleControl.xaml
    /// </summary>
    public partial class SqlJobScheduleControl : UserControl
    {
        public SqlJobScheduleControl()
        {
            InitializeComponent();
        }

        private void ScheduleSettingsOnClick(object sender, RoutedEventArgs e)
        {
            ScheduleHintCanvas.Visibility = Visibility.Collapsed;

            BaseJobSettingsModel model = DataContext as BaseJobSettingsModel;

            // Cloned so that cancelling the window leaves the job's schedule unchanged.
            ScheduleInfoModel scheduleSettings = (ScheduleInfoModel)model.ScheduleInfo.Clone();

            bool? mr = new BackupScheduleWindow(){ DataContext = scheduleSettings, Owner = Window.GetWindow(this)}.ShowDialog();

            if (mr == true)
            {
                model.ScheduleInfo = scheduleSettings;
                // The save command runs on the new schedule object, after it has replaced the old
                // one.
                model.ScheduleInfo.SaveScheduleCommand.Execute(null);
            }

            // Raised after every close, cancel included, so handlers get the edited copy even when
            // it was not committed and must check the result.
            RaiseAfterScheduleWindowClosed(mr, scheduleSettings);
        }

        public event EventHandler<Action2EventArgs<bool?, ScheduleInfoModel>> AfterScheduleWindowClosed;
        private void RaiseAfterScheduleWindowClosed(bool? mr, ScheduleInfoModel scheduleInfo)
        {
            AfterScheduleWindowClosed?.Invoke(this, new Action2EventArgs<bool?, ScheduleInfoModel>(mr, scheduleInfo));
        }

        private void ScheduleEnabledCheckBox_OnClick(object sender, RoutedEventArgs e)
        {
            CheckBox scheduleEnabledCheckBox = sender as CheckBox;

            BackupJobSettingsModel model = null;

            // Click fires after the toggle, so IsChecked is the new state; unchecking skips the
            // credential check.
            if (scheduleEnabledCheckBox.IsChecked == true)
            {
                model = DataContext as BackupJobSettingsModel;

                if(model != null)
                {
                    // A job without an id has no stored credentials, so it goes straight to the
                    // dialog.
                    var credentialsInfo = model.JobId != null
                        ? AppModel.Instance.AppController.ChannelHandler.RunF(x => x.GetJobCredentials(model.JobId.Value))
                        : null;

                    bool showDialog = false;
                    if (credentialsInfo == null)
                    {
                        showDialog = true;
                    }
                    else
                    {
                        var credentialsModel = credentialsInfo.ToApplicationModel(null);
                        var cred = credentialsModel as IIntegratedSecurityCredentials;
                        if (cred != null)
                        {
                            // Set before IsModelValid is read, so validity is judged with
                            // integrated security demanded.
                            cred.DemandingIntegratedSecurity = true;
                        }

                        showDialog = !credentialsModel.IsModelValid;
                    }

                    if (showDialog)    //Зарамаем окно для ввода логина и пароля
                    {
                        // Item1 is false when no one handles ExecSelectSqlServerDialog, and then
                        // the schedule is left as it is.
                        Tuple<bool, bool?> dialogResult = RaiseExecSelectSqlServerDialog(model);
                        bool success = dialogResult.Item1;
                        bool? disableSchedule = dialogResult.Item2;
                        // For example, a handler that sets Result to false gives (true, false) and
                        // switches the schedule off; Result true or null, or no handler, keeps it
                        // on.
                        if (success && disableSchedule != null && disableSchedule.Value == false)
                        {
                            model.ScheduleInfo.IsEnabled = false;
                        }
                    }
                }
            }

            if (scheduleEnabledCheckBox.IsChecked == true)
            {
                if (model == null)
                    model = DataContext as BackupJobSettingsModel;

                if (model == null)
                {
                    ScheduleHintCanvas.Visibility = Visibility.Collapsed;
                }
                else
                {
                    // The hint shows while at most one backup entry is enabled: with 0 or 1 it is
                    // visible, with 2 or more it is collapsed.
                    ScheduleHintCanvas.Visibility = model.ScheduleInfo.BackupInfos.BackupInfos.Count(x => x.IsEnabled) > 1 ? Visibility.Collapsed : Visibility.Visible;
                }
            }
            else
            {
                ScheduleHintCanvas.Visibility = Visibility.Collapsed;
            }

            // Deferred to ApplicationIdle so the polygon's points are re-read after the layout
            // work queued by the visibility change.
            this.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() =>
            {
                ScheduleHintPolygon.GetBindingExpression(Polygon.PointsProperty)?.UpdateTarget();
            }));
        }

        public event EventHandler<Func1EventArgs<bool?, BackupJobSettingsModel>> ExecSelectSqlServerDialog;
        /// <summary>
        /// Returns whether any handler was attached and the Result it left; with several handlers
        /// all sharing one args object, the last value written wins.
        /// </summary>
        private Tuple<bool, bool?> RaiseExecSelectSqlServerDialog(BackupJobSettingsModel dataModel)
        {
            if (ExecSelectSqlServerDialog != null)
            {
                Func1EventArgs<bool?, BackupJobSettingsModel> eventArgs = new Func1EventArgs<bool?, BackupJobSettingsModel>(dataModel);

                ExecSelectSqlServerDialog(this, eventArgs);

                return new Tuple<bool, bool?>(true, eventArgs.Result);
            }

            return new Tuple<bool, bool?>(false, default(bool?));
        }
    }
}
