/*
 * Hosts the settings editor of a backup job and keeps its edits saved: five ModelWatcher instances
 * follow the job's meta info, job info, schedule, credentials and the app-wide common settings,
 * and their change flags decide what CheckAndSaveJobInfo writes. Saves happen when the DataContext
 * moves to another job, before a run or a settings load, on a 30-second timer, after schedule
 * changes and when the main window closes. A guided setup shows at most one hint canvas (SQL
 * connection, then databases, then destinations) for the first missing piece. When the DataContext
 * changes, the watchers are pointed at the new model and SetDataContext subscribes and starts the
 * timer; DropDataContext undoes the subscriptions for the old model. CustomizeNewJob leaves a flag
 * that the next DataContext change consumes to start the setup dialogs.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Threading;
using NLog;
using Net.Tortevik.PRINORA.Context.Events;
using Net.Tortevik.PRINORA.Context.Model;
using Net.Tortevik.PRINORA.Context.Model.Common;
using Net.Tortevik.PRINORA.Context.Model.Job;
using Net.Tortevik.PRINORA.Context.Model.Job.Common;
using Net.Tortevik.PRINORA.Context.Model.Job.JobInfo;
using Net.Tortevik.PRINORA.Context.Model.Job.JobInfo.Dbms;
using Net.Tortevik.PRINORA.Context.Model.Job.JobInfo.Email;
using Net.Tortevik.PRINORA.Context.Model.Job.JobInfo.Scripts;
using Net.Tortevik.PRINORA.Context.Model.Job.Schedule;
using Net.Tortevik.PRINORA.Context.Model.JobCredentials;
using Net.Tortevik.PRINORA.Context.Watcher;
using Net.Tortevik.SQLBackupAndFTP.Control.Job.Common;
using Net.Tortevik.SQLBackupAndFTP.Control.Job.Sql;
using Net.Tortevik.SQLBackupAndFTP.Control.Script;
using Net.Tortevik.SQLBackupAndFTP.Form;
using Net.Tortevik.SQLBackupAndFTP.Form.Ext;
using Context = Net.Tortevik.PRINORA.Context;
using CredentialsShortItemModel = Net.Tortevik.PRINORA.Context.Model.JobCredentials.CredentialsItemModel;
using Timer = System.Timers.Timer;
using Screen = System.Windows.Forms.Screen;
using MessageBoxOptions = System.Windows.MessageBoxOptions;

namespace Net.Tortevik.SQLBackupAndFTP.Control.Job
{
    public partial class BackupJobSettingsControl : UserControl
    {
        /// <summary>
        /// Shared by two code paths: the lazy creation of JobTimer and the save that schedule
        /// changes trigger.
        /// </summary>
        private readonly object _padLock = new object();
        /// <summary>
        /// Set to true by CustomizeNewJob and cleared by the DataContextChanged handler once the
        /// new model arrives; null until a new job is first customized.
        /// </summary>
        private bool? _isJobCustomizing;
        /// <summary>
        /// The destinations popup that is open now; any scroll of the settings viewer closes it.
        /// </summary>
        private Popup _openedPopup;
        private ModelWatcher _jobInfoWatcher;
        private ModelWatcher _scheduleInfoWatcher;
        private ModelWatcher _jobMetaInfoWatcher;
        private ModelWatcher _jobCredentialsWatcher;
        private ModelWatcher _jobCommonSettingsWatcher;
        /// <summary>
        /// Set while a schedule-triggered save runs, so other schedule tasks can skip theirs; read
        /// both outside and inside _padLock.
        /// </summary>
        private bool _isProgressUpdatedSchedulePointInfo;
        /// <summary>
        /// Volatile because it is read from timer and UI threads; the timer's Disposed handler sets
        /// it back to null, so JobTimer then builds a new one.
        /// </summary>
        private volatile Timer _jobTimer;

        public BackupJobSettingsControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The flag must be set before the command runs, so that the DataContextChanged handler
        /// sees it when the created job becomes the DataContext.
        /// </summary>
        public void CustomizeNewJob(JobItemsModel jobItems)
        {
            _isJobCustomizing = true;
            jobItems.CreateBackupJobCommand.Execute();
        }

        /// <summary>
        /// Falls back to the current DataContext; a job without an Id is saved first, and a job
        /// whose credentials are missing or have no Id opens the SQL server dialog.
        /// </summary>
        private void CustomizeJob(BackupJobSettingsModel dataContext = null)
        {
            var model = dataContext ?? DataContext as BackupJobSettingsModel;
            if (model != null)
            {
                if (model.JobId == null)
                {
                    CheckAndSaveJobInfo();
                }

                var credentials = model.JobCredentials;
                if (credentials?.Id == null)
                {
                    JobServerConnectionControl.ExecSelectSqlServerDialog();
                }
            }
        }

        /// <summary>
        /// Vetoes the database dialog while the job has no saved credentials, and shows a message
        /// captioned with the job name; when the DataContext is not a backup job, e.Result is left
        /// as it is.
        /// </summary>
        private void JobSelectDatabasesControl_DialogCreating(object sender, Func1EventArgs<bool, IWithDatabaseItems> e)
        {
            if (DataContext is BackupJobSettingsModel model)
            {
                e.Result = model.JobCredentials.Id != null;
                if (!e.Result)
                {
                    MessageBoxExt.ShowMessageBox(this, Context.Resources.Resource.Exc_NoSqlConnectionMessage, model.JobName, MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
        }

        /// <summary>
        /// Argument1 is the dialog result: only on true is the selection kept and the job info
        /// saved, but the hints are rechecked on cancel as well.
        /// </summary>
        private void JobSelectDatabasesControl_DatabaseItemsSelected(object sender, Action3EventArgs<bool?, IWithDatabaseItems, Context.Model.Job.JobInfo.Dbms.DatabaseItemsModel> e)
        {
            if(e.Argument1 == true)
            {
                // A new collection of just the IsSelected databases replaces the old one, so
                // unselected entries are dropped from the stored model.
                e.Argument3.Databases = new System.Collections.ObjectModel.ObservableCollection<Context.Model.Job.JobInfo.Dbms.DatabaseModel>(e.Argument3.Databases.Where(x => x.IsSelected));
                e.Argument2.DatabaseItems = e.Argument3;
                (DataContext as BackupJobSettingsModel)?.JobInfo.SaveJobInfoCommand.Execute();
            }

            CheckJobCustomization();
        }

        /// <summary>
        /// Hooks the main window's Closing so pending edits are saved on exit, and subscribes to
        /// the server connection control's dialog and selection events.
        /// </summary>
        private void BackupJobSettingsControl_OnLoaded(object sender, RoutedEventArgs e)
        {
            var mainWindow = Application.Current?.MainWindow;
            if (mainWindow != null)
            {
                mainWindow.Closing += BackupJobSettingsControl_Closing;
            }

            JobServerConnectionControl.DialogCreated += JobServerConnectionControl_DialogCreated;
            JobServerConnectionControl.ServerConnectionSelected += JobServerConnectionControl_ServerConnectionSelected;
        }

        /// <summary>
        /// Disposing the timer also clears _jobTimer through its Disposed handler, so a later
        /// JobTimer access creates a fresh timer.
        /// </summary>
        private void BackupJobSettingsControl_OnUnloaded(object sender, RoutedEventArgs e)
        {
            _jobTimer?.Dispose();
            var mainWindow = Application.Current?.MainWindow;
            try
            {
                if (mainWindow != null)
                {
                    mainWindow.Closing -= BackupJobSettingsControl_Closing;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "BackupJobSettingsControl_OnUnloaded");
            }
        }

        /// <summary>
        /// When the server dialog becomes active this control's window is not, so
        /// CheckJobCustomization hides all hints while the dialog is in front.
        /// </summary>
        private void JobServerConnectionControl_DialogCreated(object sender, Action1EventArgs<Window> e)
        {
            e.Value.Activated += (s1, e1) => CheckJobCustomization();
        }

        /// <summary>
        /// Credentials are saved only on OK and only when the chosen item and its Id are both
        /// non-null; the property pattern checks both.
        /// </summary>
        private void JobServerConnectionControl_ServerConnectionSelected(object sender, Action3EventArgs<bool?, IWithJobCredentials, CredentialsShortItemModel> e)
        {
            if(e.Argument1 == true)
            {
                if (e.Argument3 is {Id: { }})
                {
                    e.Argument2.JobCredentials?.SaveJobCredentialsCommand.Execute(e.Argument3);
                }
            }

            CheckJobCustomization();
        }

        /// <summary>
        /// Flushes pending edits before a run and hands back the saved model, which is null when
        /// the meta-info watcher has no model.
        /// </summary>
        private void JobHeaderControl_OnBeforeRun(object sender, FuncEventArgs<BaseJobSettingsModel> e)
        {
            e.Value = CheckAndSaveJobInfo();
        }

        private void RootGrid_OnLoaded(object sender, RoutedEventArgs e)
        {
            MoreOrLessSettingsLinkCheckBox.IsChecked = false;
        }

        /// <summary>
        /// The schedule control asks for the SQL server dialog through this event; its dialog
        /// result is passed back unchanged.
        /// </summary>
        private void SqlJobScheduleControl_OnExecSelectSqlServerDialog(object sender, Func1EventArgs<bool?, BackupJobSettingsModel> e)
        {
            e.Result = JobServerConnectionControl.ExecSelectSqlServerDialog();
        }

        /// <summary>
        /// On OK the schedule watcher is pointed at the returned schedule model, so later edits are
        /// tracked on that instance.
        /// </summary>
        private void SqlJobScheduleControl_OnAfterScheduleWindowClosed(object sender, Action2EventArgs<bool?, ScheduleInfoModel> e)
        {
            if(e.Argument1 == true)
            {
                ScheduleInfoWatcher.Model = e.Argument2;
            }
        }

        /// <summary>
        /// Leaves the result null when the argument is not a backup job.
        /// </summary>
        private void JobNotificationsControl_OnGetterEmailSettings(object sender, Func1EventArgs<EmailInfoModel, BaseJobSettingsModel> e)
        {
            e.Result = (e.Argument as BackupJobSettingsModel)?.JobInfo.EmailInfo;
        }

        /// <summary>
        /// Any other job model type is ignored.
        /// </summary>
        private void JobNotificationsControl_OnSetterEmailAdvancedSettings(object sender, Action2EventArgs<BaseJobSettingsModel, EmailAdvancedSettingsModel> e)
        {
            if(e.Argument1 is BackupJobSettingsModel model)
            {
                model.JobInfo.EmailInfo.EmailAdvancedSettings = e.Argument2;
            }
        }

        /// <summary>
        /// The scroll handler added here is removed in OnPopupClosed, so the two calls must stay
        /// paired.
        /// </summary>
        private void JobDestinationsControl_OnPopupOpened(object sender, EventArgs e)
        {
            var popup = sender as Popup;
            _openedPopup = popup;
            JobSettingsScrollViewer.ScrollChanged += JobSettingsScrollViewerOnScrollChanged;

            CheckJobCustomization();
        }

        private void JobDestinationsControl_OnPopupClosed(object sender, EventArgs e)
        {
            _openedPopup = null;
            JobSettingsScrollViewer.ScrollChanged -= JobSettingsScrollViewerOnScrollChanged;

            CheckJobCustomization();
        }

        private void JobSettingsScrollViewerOnScrollChanged(object sender, ScrollChangedEventArgs scrollChangedEventArgs)
        {
            if (_openedPopup != null)
            {
                _openedPopup.IsOpen = false;
            }
        }

        /// <summary>
        /// Rechecks the hints each time the destination settings window is activated.
        /// </summary>
        private void JobDestinationsControl_OnDestinationSettingsWindowActivated(object sender, EventArgs e)
        {
            var model = DataContext as BackupJobSettingsModel;
            CheckJobCustomization(model);
        }

        /// <summary>
        /// Only a selection that did not end with true triggers a recheck here.
        /// </summary>
        private void JobDestinationsControl_OnAfterSelectDestinationType(object sender, Action1EventArgs<bool?> e)
        {
            if (e.Value != true)
            {
                var model = DataContext as BackupJobSettingsModel;
                CheckJobCustomization(model);
            }
        }

        /// <summary>
        /// The script window edits a clone; only on OK does the clone become the view control's
        /// DataContext, so a cancel leaves the original script untouched.
        /// </summary>
        private void JobCustomScriptsControl_OnClickEditScript(object sender, Action2EventArgs<JobScriptViewControl, ScriptInfoModel> e)
        {
            var clone = e.Argument2.Clone() as ScriptInfoModel;
            var window = new JobScriptWindow
            {
                Owner = Window.GetWindow(this), 
                DataContext = clone
            };

            var isOk = window.ShowDialog();
            if (isOk == true)
            {
                e.Argument1.DataContext = clone;
            }
        }

        private void EncryptionPasswordButton_OnClick(object sender, RoutedEventArgs e)
        {
            // The password is edited apart and taken on OK, so a cancel keeps the job's password.
            var compression = (DataContext as BackupJobSettingsModel)?.JobInfo.CompressionInfo;
            if (compression != null)
            {
                var password = new Context.Model.Security.PasswordSetupModel { Password = compression.Password };
                var window = new EncryptionPasswordWindow { Owner = Window.GetWindow(this), DataContext = password };
                if (window.ShowDialog() == true)
                {
                    compression.Password = password.Password;
                }
            }
        }

        private void PhpMyAdminBackupOptionsOnClick(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            // As MySQL's options link: the window edits a copy of the job's options, which the job takes on OK.
            var jobInfo = (DataContext as BackupJobSettingsModel)?.JobInfo;
            // Throws InvalidOperationException when there is no job info or its options are not
            // phpMyAdmin options.
            var backupOption = (jobInfo?.BackupOptions as Context.Model.Job.JobInfo.BackupOption.PhpMyAdminBackupOptionsModel
                                ?? throw new InvalidOperationException("Backup option is null")).Clone() as Context.Model.Job.JobInfo.BackupOption.PhpMyAdminBackupOptionsModel;
            var window = new Form.BackupAdvancedOption.PhpMyAdvancedOptionWindow { Owner = Window.GetWindow(this), DataContext = backupOption };
            if (window.ShowDialog() == true)
            {
                jobInfo.BackupOptions = backupOption;
            }
        }

        /// <summary>
        /// The old job is saved while the watchers still point at it, then unhooked; it is handled
        /// only when it has JobItems, the same condition under which SetDataContext subscribed it.
        /// </summary>
        private void BackupJobSettingsControl_OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is BackupJobSettingsModel old && old.JobItems != null)
            {
                CheckAndSaveJobInfo();
                DropDataContext(old);
            }

            if (e.NewValue != null)
            {
                if (e.NewValue is BackupJobSettingsModel dataContext)
                {
                    JobMetaInfoWatcher.Model = dataContext;
                    JobInfoWatcher.Model = dataContext.JobInfo;
                    ScheduleInfoWatcher.Model = dataContext.ScheduleInfo;
                    JobCredentialsWatcher.Model = dataContext.JobCredentials;
                    // Common settings come from the app-wide singleton, not from the job, so they
                    // are watched on every job switch.
                    JobCommonSettingsWatcher.Model = AppModel.Instance.JobCommonSettings;
                    JobInfoWatcher.Model = dataContext.JobInfo; 
                    if (dataContext.JobItems != null)
                    {
                        SetDataContext(dataContext);
                    }

                    if (_isJobCustomizing == true)
                    {
                        _isJobCustomizing = false;
                        // BeginInvoke defers the dialogs until the dispatcher runs the action
                        // after this handler returns, rather than opening them inside the
                        // DataContext change.
                        this.Dispatcher.BeginInvoke(
                            new Action(() => { CustomizeJob(dataContext); }));
                    }
                }
            }
        }

        /// <summary>
        /// Subscribes the load command and the watchers; DropDataContext removes these same
        /// handlers.
        /// </summary>
        private void SetDataContext(BackupJobSettingsModel dataContext)
        {
            dataContext.JobItems.LoadJobSettingsCommand.BeforeExecute += LoadJobSettingsCommand_BeforeExecute;
            dataContext.JobItems.LoadJobSettingsCommand.AfterExecute += LoadJobSettingsCommand_AfterExecute;
            ScheduleInfoWatcher.PropertyChanged += ScheduleInfoWatcherOnPropertyChanged;
            JobMetaInfoWatcher.PropertyChanged += JobMetaInfoWatcherOnModelStatusChanged;
            JobCredentialsWatcher.PropertyChanged += JobCredentialsWatcherOnPropertyChanged;
            JobInfoWatcher.PropertyChanged += JobInfoWatcherOnPropertyChanged;

            // force only matters when the control has no window yet: GetWindow returning null
            // makes force the deciding value, while an existing but inactive window still hides
            // the hints.
            CheckJobCustomization(dataContext, true);
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                // The timer is not started in the designer.
                JobTimer.Start();
            }
        }

        /// <summary>
        /// Saves the current job's edits before other settings are loaded.
        /// </summary>
        private void LoadJobSettingsCommand_BeforeExecute(object sender, CommandEventArgs e)
        {
            CheckAndSaveJobInfo();
        }

        /// <summary>
        /// The timer is stopped before unsubscribing, mirroring SetDataContext in reverse.
        /// </summary>
        private void DropDataContext(BackupJobSettingsModel dataContext)
        {
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                JobTimer.Stop();
            }

            ScheduleInfoWatcher.PropertyChanged -= ScheduleInfoWatcherOnPropertyChanged;
            JobMetaInfoWatcher.PropertyChanged -= JobMetaInfoWatcherOnModelStatusChanged;
            JobCredentialsWatcher.PropertyChanged -= JobCredentialsWatcherOnPropertyChanged;
            JobInfoWatcher.PropertyChanged -= JobInfoWatcherOnPropertyChanged;
            dataContext.JobItems.LoadJobSettingsCommand.AfterExecute -= LoadJobSettingsCommand_AfterExecute;
            dataContext.JobItems.LoadJobSettingsCommand.BeforeExecute -= LoadJobSettingsCommand_BeforeExecute;
        }

        /// <summary>
        /// When the loaded job is marked deleted, a not-found message is shown over the owning
        /// window, or without an owner and with an empty caption when there is no window.
        /// </summary>
        private void LoadJobSettingsCommand_AfterExecute(object sender, CommandEventArgs e)
        {
            if (e.Parameter is JobItemModel job && job.IsDeleted)
            {
                var window = Window.GetWindow(this);
                if (window == null)
                {
                    MessageBox.Show(Context.Resources.Resource.Ui_JobNotFoundErrorMessage, string.Empty, MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }
 
                MessageBox.Show(window, Context.Resources.Resource.Ui_JobNotFoundErrorMessage, window.Title, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Whenever the meta-info watcher raises PropertyChanged, the meta info is saved at once
        /// instead of waiting for the timer.
        /// </summary>
        private void JobMetaInfoWatcherOnModelStatusChanged(object sender, EventArgs eventArgs)
        {
            (DataContext as BackupJobSettingsModel)?.SaveJobMetaInfoCommand.Execute();
        }

        private void JobInfoWatcherOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            CheckJobCustomization();
        }

        /// <summary>
        /// Saves on a thread-pool task. A task that sees the flag set skips its save; one that
        /// passed the outer check before the flag was set waits on the lock and, since the flag is
        /// cleared before the lock is released, saves again afterwards.
        /// </summary>
        private void ScheduleInfoWatcherOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Task.Factory.StartNew(() =>
                {
                    if (!_isProgressUpdatedSchedulePointInfo)
                    {
                        lock (_padLock)
                        {
                            if (!_isProgressUpdatedSchedulePointInfo)
                            {
                                _isProgressUpdatedSchedulePointInfo = true;
                                try
                                {
                                    // On this thread UpdateDataContext skips the focused-control
                                    // flush, because thread-pool threads are not STA.
                                    CheckAndSaveJobInfo();
                                }
                                finally
                                {
                                    _isProgressUpdatedSchedulePointInfo = false;
                                }
                            }
                        }
                    }
                }
            )
            .ContinueWith(
                t =>
                {
                    // With OnlyOnFaulted this continuation runs only when the save threw, and it
                    // only logs.
                    if (t.Exception != null)
                    {
                        Log.Error(t.Exception, "ScheduleInfoWatcherOnPropertyChanged");
                    }
                }, TaskContinuationOptions.OnlyOnFaulted);
        }

        private void JobCredentialsWatcherOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change of the credentials Id affects the connection hint.
            if (e.PropertyName == "Id")
            {
               CheckJobCustomization();
            }
        }

        private void ScheduleSettingsGrid_OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Any new schedule context hides the schedule hint.
            SqlJobScheduleControl.ScheduleHintCanvas.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// The hints are chained: a missing credentials Id shows the connection hint; otherwise, no
        /// databases and no all-non-system choice show the databases hint; otherwise, no
        /// destinations and a closed popup show the destinations hint. For example, credentials
        /// set, AllNonSystemDatabases false and zero databases show only the databases hint.
        /// </summary>
        private void CheckJobCustomization(BackupJobSettingsModel dataContext = null, bool force = false)
        {
            Log.Debug("CheckJobCustomization");
            // Dispatcher processing is suspended while the visibilities change; the scope ends
            // before the polygon refresh below is queued.
            using (this.Dispatcher.DisableProcessing())
            {
                // An inactive window hides every hint; with no window at all, force decides.
                if ((Window.GetWindow(this)?.IsActive ?? force)
                    && (dataContext ?? DataContext as BackupJobSettingsModel) is BackupJobSettingsModel model)
                {
                    JobServerConnectionControl.SqlConnectionHintCanvas.Visibility = model.JobCredentials?.Id == null
                        ? Visibility.Visible
                        : Visibility.Collapsed;
                    if (JobServerConnectionControl.SqlConnectionHintCanvas.Visibility == Visibility.Collapsed)
                    {
                        JobSelectDatabasesControl.DatabasesHintCanvas.Visibility =
                            model.JobInfo.DatabaseItems.AllNonSystemDatabases || model.JobInfo.DatabaseItems.Databases.Count > 0
                                ? Visibility.Collapsed
                                : Visibility.Visible;
                        if (JobSelectDatabasesControl.DatabasesHintCanvas.Visibility == Visibility.Collapsed)
                        {
                            JobDestinationsControl.DestinationsHintCanvas.Visibility =
                                model.DestinationItems.JobDestinationItems.Count == 0
                                && !JobDestinationsControl.SelectDestonationPopup.IsOpen
                                    ? Visibility.Visible
                                    : Visibility.Collapsed;
                        }
                        else
                        {
                            JobDestinationsControl.DestinationsHintCanvas.Visibility = Visibility.Collapsed;
                        }
                    }
                    else
                    {
                        JobSelectDatabasesControl.DatabasesHintCanvas.Visibility = Visibility.Collapsed;
                        JobDestinationsControl.DestinationsHintCanvas.Visibility = Visibility.Collapsed;
                    }
                }
                else
                {
                    JobServerConnectionControl.SqlConnectionHintCanvas.Visibility = Visibility.Collapsed;
                    JobSelectDatabasesControl.DatabasesHintCanvas.Visibility = Visibility.Collapsed;
                    JobDestinationsControl.DestinationsHintCanvas.Visibility = Visibility.Collapsed;
                }
            }

            // At ApplicationIdle priority, after pending layout work, each hint polygon's Points
            // binding is pulled from its source again.
            this.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() =>
                {
                    JobServerConnectionControl.SqlConnectionHintPolygon.GetBindingExpression(Polygon.PointsProperty)?.UpdateTarget();

                    JobSelectDatabasesControl.DatabasesHintPolygon.GetBindingExpression(Polygon.PointsProperty)?.UpdateTarget();

                    JobDestinationsControl.DestinationsHintPolygon.GetBindingExpression(Polygon.PointsProperty)?.UpdateTarget();
                }));
        }

        /// <summary>
        /// The credentials watcher is not included; credentials are saved through their own command
        /// when a connection is selected.
        /// </summary>
        private bool IsNeedSave => JobMetaInfoWatcher.IsModelStatusChanged
                                   || JobInfoWatcher.IsModelStatusChanged
                                   || ScheduleInfoWatcher.IsModelStatusChanged
                                   || JobCommonSettingsWatcher.IsModelStatusChanged;

        /// <summary>
        /// Runs the status cycle only from None: Save, then Saved after about 2 s, then None after
        /// about 2 s more. Calls made during a cycle are ignored, so several saves in one pass give
        /// one cycle. It acts on the selected job, not on the model that was saved.
        /// </summary>
        private void SendSaveJobSignal()
        {
            var model = AppModel.Instance.JobItems.SelectedJob;
            if (model.SaveJobStatus.Value == SaveJobState.None)
            {
                model.SaveJobStatus = EnumModel<SaveJobState>.GetInstanse(SaveJobState.Save);
                Task.Factory.StartNew(() =>
                {
                    Thread.Sleep(2000);
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        model.SaveJobStatus = EnumModel<SaveJobState>.GetInstanse(SaveJobState.Saved);
                    }));

                    Thread.Sleep(2000);
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        model.SaveJobStatus = EnumModel<SaveJobState>.GetInstanse(SaveJobState.None);
                    }));
                });
            }
        }

        /// <summary>
        /// Flushes the focused control, then saves each part whose watcher flagged a change and
        /// clears that flag. Nothing is saved unless the job list holds an entry with the same
        /// JobId. A null JobId sets isSave, which forces all four parts to be saved, provided the
        /// list holds an entry whose JobId is also null.
        /// </summary>
        private BaseJobSettingsModel CheckAndSaveJobInfo()
        {
            UpdateDataContext();
            var model = JobMetaInfoWatcher.Model as BaseJobSettingsModel;
            if (model != null)
            {
                if (model.JobItems.Jobs.Any(x => x.JobId == model.JobId))
                {
                    var isSave = !model.JobId.HasValue;
                    if (JobMetaInfoWatcher.IsModelStatusChanged || isSave)
                    {
                        model.SaveJobMetaInfoCommand.Execute();
                        JobMetaInfoWatcher.IsModelStatusChanged = false;
                        SendSaveJobSignal();
                    }

                    if (JobInfoWatcher.IsModelStatusChanged || isSave)
                    {
                        (JobInfoWatcher.Model as JobInfoModel)?.SaveJobInfoCommand.Execute();
                        JobInfoWatcher.IsModelStatusChanged = false;
                        SendSaveJobSignal();
                    }

                    if (ScheduleInfoWatcher.IsModelStatusChanged || isSave)
                    {
                        (ScheduleInfoWatcher.Model as ScheduleInfoModel)?.SaveScheduleCommand.Execute();
                        ScheduleInfoWatcher.IsModelStatusChanged = false;
                        SendSaveJobSignal();
                    }

                    if (JobCommonSettingsWatcher.IsModelStatusChanged || isSave)
                    {
                        var jobCommonSettings = JobCommonSettingsWatcher.Model as JobCommonSettingsModel;
                        jobCommonSettings?.SaveJobCommonSettingsCommand.Execute(jobCommonSettings);
                        JobCommonSettingsWatcher.IsModelStatusChanged = false;
                        SendSaveJobSignal();
                    }
                }
            }

            // Returns the watched model even when nothing needed saving, and null when there is
            // none.
            return model;
        }

        /// <summary>
        /// A TextBox writes its Text binding on lost focus by default, so a value still being typed
        /// would not be saved without this explicit UpdateSource.
        /// </summary>
        private void UpdateDataContext()
        {
            // Keyboard state belongs to the UI thread; timer and task threads are thread-pool MTA
            // threads, so there this step is skipped.
            if (Thread.CurrentThread.GetApartmentState() == ApartmentState.STA)
            {
                var element = Keyboard.FocusedElement;
                if (element is TextBox textBox)
                {
                    var targetElement = textBox.GetBindingExpression(TextBox.TextProperty);
                    if (targetElement != null && !textBox.IsReadOnly && textBox.IsEnabled)
                    {
                        targetElement.UpdateSource();
                    }
                }
                else
                {
                    // The other focused control handled is a DateTimeUpDown, whose Value binding
                    // is pushed the same way when it is editable and enabled.
                    var dateTime = element as Xceed.Wpf.Toolkit.DateTimeUpDown;
                    var bindingElement = dateTime?.GetBindingExpression(Xceed.Wpf.Toolkit.DateTimeUpDown.ValueProperty);
                    if (bindingElement != null && !dateTime.IsReadOnly && dateTime.IsEnabled)
                    {
                        bindingElement.UpdateSource();
                    }
                }
            }
        }

        /// <summary>
        /// Saves only when a watched part changed; errors are logged and e.Cancel is never set, so
        /// the window still closes.
        /// </summary>
        private void BackupJobSettingsControl_Closing(object sender, CancelEventArgs e)
        {
            if (IsNeedSave)
            {
                try
                {
                    CheckAndSaveJobInfo();
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "BackupJobSettingsControl_Closing");
                }
            }
        }

        /// <summary>
        /// Each watcher is created on first access and keeps its own change flag, which IsNeedSave
        /// and CheckAndSaveJobInfo read and reset.
        /// </summary>
        protected ModelWatcher JobInfoWatcher => _jobInfoWatcher ?? (_jobInfoWatcher = new ModelWatcher(true));

        protected ModelWatcher ScheduleInfoWatcher => _scheduleInfoWatcher ?? (_scheduleInfoWatcher = new ModelWatcher(false, "IsEnabled", "StartAt"));

        protected ModelWatcher JobMetaInfoWatcher => _jobMetaInfoWatcher ?? (_jobMetaInfoWatcher = new ModelWatcher(false, "JobName"));

        protected ModelWatcher JobCredentialsWatcher => _jobCredentialsWatcher ?? (_jobCredentialsWatcher = new ModelWatcher(false, "Id"));

        protected ModelWatcher JobCommonSettingsWatcher => _jobCommonSettingsWatcher ?? (_jobCommonSettingsWatcher = new ModelWatcher(true));

        /// <summary>
        /// Double-checked creation under _padLock; the 30000 ms interval makes the timer fire every
        /// 30 s on a thread-pool thread, and it keeps firing until Stop or Dispose.
        /// </summary>
        protected Timer JobTimer
        {
            get
            {
                if (_jobTimer == null)
                {
                    lock (_padLock)
                    {
                        if (_jobTimer == null)
                        {
                            var timer = new Timer(30000);
                            timer.Elapsed += (sender, args) =>
                            {
                                // Exceptions are logged here, so a failed save does not stop later
                                // ticks.
                                try
                                {

                                    CheckAndSaveJobInfo();
                                    Refresh7Zip();
                                }
                                catch (Exception ex)
                                {
                                    Log.Error(ex, "JobTimer");
                                }
                            };

                            timer.Disposed += (sender, args) => { _jobTimer = null; };

                            _jobTimer = timer;
                        }
                    }
                }

                return _jobTimer;
            }
        }

        /// <summary>
        /// Reloads the common settings unless 7-Zip is installed and the opened job uses Max
        /// compression; for example, installed 7-Zip with any other method reloads on every tick.
        /// </summary>
        private void Refresh7Zip()
        {
            if (AppModel.Instance.JobItems.OpenedJob is BackupJobSettingsModel backupModel)
            {
                if (!(AppModel.Instance.JobCommonSettings.IsInstalled7Zip 
                      && backupModel.JobInfo.CompressionInfo.CompressionMethod.Value ==
                      Context.Model.Job.JobInfo.Compression.CompressionMethod.Max))
                {
                    AppModel.Instance.JobCommonSettings.LoadJobCommonSettingsCommand.Execute(AppModel.Instance.JobCommonSettings);
                }
            }
        }

        /// <summary>
        /// The logger is looked up again on each access through GetCurrentClassLogger.
        /// </summary>
        private static Logger Log => LogManager.GetCurrentClassLogger();
    }
}
