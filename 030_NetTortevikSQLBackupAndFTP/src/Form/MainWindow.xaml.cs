/*
 * Runs the application's main window. On load it binds the shared AppModel singleton as
 * DataContext, subscribes to model and controller events and shows a loading placeholder. A
 * background task then pings the service and loads license, jobs, common settings and down-alert
 * data; if the ping fails, it waits for the service monitor to report Started and performs the
 * same loads. When the job list load finishes, the placeholder becomes the job viewer or a
 * password prompt, and opening a job swaps in one of three lazily created settings controls.
 * Window bounds are restored from user settings in the constructor and saved on close, and a
 * corrupt settings file is deleted and reset.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Configuration;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Windows.Markup;
using PRINORA.Channel.Contract.DataContract.Enum;
using Microsoft.Win32;
using NLog;
using Net.Tortevik.PRINORA.Context.ChannelToService.OperationHandlers.Service;
using Net.Tortevik.PRINORA.Context.Model;
using Net.Tortevik.PRINORA.Context.Model.Ads;
using Net.Tortevik.PRINORA.Context.Model.CommonSettings;
using Net.Tortevik.PRINORA.Context.Model.Common;
using Net.Tortevik.PRINORA.Context.Model.Job;
using Net.Tortevik.PRINORA.Context.Model.Job.Commands.Ext;
using Net.Tortevik.PRINORA.Context.Model.Job.Controllers;
using Net.Tortevik.PRINORA.Context.Model.Tools.Service;
using Net.Tortevik.PRINORA.Context.Resources;
using Net.Tortevik.SQLBackupAndFTP.Control.Common;
using Net.Tortevik.SQLBackupAndFTP.Control.Job;
using Net.Tortevik.SQLBackupAndFTP.Control.Security;
using Net.Tortevik.SQLBackupAndFTP.Form.SimpleForm;
using Net.Tortevik.SQLBackupAndFTP.Form.Tools;
using Net.Tortevik.SQLBackupAndFTP.Properties;
using Net.Tortevik.DorneDex.Defs.Common;
using Net.Tortevik.DorneDex.Provider.Context;
using Net.Tortevik.DorneDex.Tools;
using JobType = Net.Tortevik.PRINORA.Context.Model.Job.JobType;
using ResponseCode = PRINORA.Channel.Contract.DataContract.Enum.ResponseCode;

namespace Net.Tortevik.SQLBackupAndFTP.Form
{
    public partial class MainWindow : Window, IDisposable
    {
        /// <summary>
        /// Relative name, so File.Exists in ImportOnClick resolves it against the process's current
        /// working directory.
        /// </summary>
        private const String PrinoraMigrationFileName = "PRINORA.Migration.exe";
        /// <summary>
        /// Created on first use by the BackupJobSettingsControl property and reused for every
        /// backup-type job that is opened; the restore and maintenance fields work the same way.
        /// </summary>
        private CommonBackupJobSettingsControl _backupJobSettingsControl;
        /// <summary>
        /// volatile so a thread reading the field outside the lock in the double-checked getter
        /// sees the assigned reference; Dispose releases and clears this field.
        /// </summary>
        private volatile RestoreJobSettingsControl _restoreJobSettingsControl;
        private volatile MaintenanceJobSettingsControl _maintenanceJobSettingsControl;
		
		/// <summary>
		/// Shared by all three lazy getters, so only one of them constructs a control at a time.
		/// </summary>
		private readonly Object _syncRoot = new Object();
        /// <summary>
        /// Restores saved window bounds; if that failed with a reportable error, it queues a Yes/No
        /// prompt that, on Yes, restarts the application once the current one exits.
        /// </summary>
        public MainWindow() {
            // Registered before InitializeComponent so binding errors raised while the XAML loads
            // are logged too; exceptions from the logging call itself are swallowed so they cannot
            // break binding.
            BindingErrorListener.Listen(message => {
                try {
                    Log.Error(@"DataBinding Error: ""{0}""", message);
                } catch (Exception) { /* ignore */ }
            });
            InitializeComponent();

            // In the designer no settings are read and no prompt is queued.
            if (DesignerProperties.GetIsInDesignMode(this)) { return; }
            // LoadBounds returns false with a null error for failures other than configuration
            // errors; those are only logged, and no prompt is shown for them.
            if (!LoadBounds(this, out var errorBounds) && errorBounds != null) {
                string appName = ProductInfo.ProductProvider.ProductInfo.ProductName;
                var errorMessage = errorBounds.GetFullMessage(128, " > ");
                var message = string.Format(Resource.Ui_ApplicationLocalSettingsLoadError2, appName, errorMessage);      
                // BeginInvoke defers the message box until the dispatcher runs, so it is not shown
                // from inside the constructor while the window is still being built.
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(
                   () => {
                       if (MessageBox.Show(message, appName, MessageBoxButton.YesNo, MessageBoxImage.Hand, MessageBoxResult.Yes)
                        == MessageBoxResult.Yes) {
                            // Attached to Application.Exit so the new process starts only while
                            // this one shuts down; the using disposes the Process handle, not the
                            // started process.
                            Application.Current.Exit += (s, e) => {
                                using (Process.Start(Assembly.GetExecutingAssembly().Location)) {
                                }
                            };
                            // The Exit handler above runs only if closing this window leads the
                            // application to shut down.
                            Application.Current.MainWindow.Close();
                        }                    
                   }));
            }
        }

        /// <summary>
        /// Wires the model to the window and starts loading off the UI thread; the loading
        /// placeholder stays until LoadJobItemsCommand_AfterExecute replaces it.
        /// </summary>
        private void MainWindow_OnLoaded(object sender, RoutedEventArgs e) {
            Log.Debug("{0}. Begin.", "MainWindow_OnLoaded");
            if (!DesignerProperties.GetIsInDesignMode(this)) {
                var window = sender as MainWindow;
                var appModel = AppModel.Instance; 
                // MainWindow_OnClosed detaches the JobsController and UpdateController handlers
                // attached here.
                appModel.JobItems.PropertyChanged += JobItemsOnPropertyChanged;
                appModel.JobItems.LoadJobItemsCommand.AfterExecute += LoadJobItemsCommand_AfterExecute;
                appModel.AppController.JobsController.JobRunningThatUserClicked += JobsController_JobRunningThatUserClicked;
                appModel.AppController.UpdateController.BeforeUpdate += UpdateController_BeforeUpdate;
                appModel.OnUserMessage += AppModel_OnUserMessage;
                // Setting DataContext raises MainWindow_OnDataContextChanged, which subscribes to
                // the ads model and requests ads.
                window.DataContext = appModel;
                // Stays false until the job list load completes on the dispatcher.
                appModel.IsLoaded = false;
                JobContentBorder.Child = new LoadingProgressControl() {
                    VerticalAlignment = VerticalAlignment.Center,
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    Margin = new Thickness(12, 0, 12, 0),
                    DataContext = Resource.Ui_LoadingLabel
                };
                // The service ping and the loads run in a task so they do not block the UI thread.
                var t = new Task(() => {
                    // When the service answers, license, jobs, common settings and down-alert data
                    // load in that order; the jobs load raises AfterExecute, which swaps out the
                    // placeholder.
                    if (ServiceHandler.PingService()) {
                        appModel.LicenseState.UpdateLicenseCommand.Execute(null);
                        appModel.JobItems.LoadJobItemsCommand.Execute(appModel.JobItems);                      
                        appModel.JobCommonSettings.LoadJobCommonSettingsCommand.Execute(null);
                        appModel.DownAlert.LoadCommand.Execute(null);
                        appModel.DownAlert.SetAutoSave();
                    }
                    else {
                        // Otherwise OffServiceStateOnPropertyChanged waits for the monitor to
                        // report Started and then runs the same loads.
                        appModel.ServiceMonitor.RefreshStatus();
                        appModel.ServiceMonitor.PropertyChanged += OffServiceStateOnPropertyChanged;                   
                    }
                });
                // OnlyOnFaulted makes this continuation run only when the task throws; it reports
                // the aggregated exception.
                t.ContinueWith(x => {
                    if (x.Exception != null) {
                        App.ShowErrorMessage(x.Exception);
                    }
                }, TaskContinuationOptions.OnlyOnFaulted);
                t.Start();
            }
            // Refreshes the title binding every five minutes, first five minutes after load; the
            // reference keeps the timer from being collected, and MainWindow_OnUnloaded disposes
            // it.
            UiUpdaterTimes = new Timer(OnTimerUiUpdate, this, TimeSpan.FromMinutes(5), TimeSpan.FromMinutes(5));
            Log.Debug("{0}. Return.", "MainWindow_OnLoaded");
        }

        /// <summary>
        /// May be raised on the loading task's thread, so the UI change is marshalled through the
        /// dispatcher.
        /// </summary>
        private void LoadJobItemsCommand_AfterExecute(object sender, Net.Tortevik.PRINORA.Context.Model.Common.CommandEventArgs e) {
            Dispatcher.BeginInvoke(
                DispatcherPriority.Normal,
                new Action(() => {
                    var app = AppModel.Instance;
                    // Any response code other than EmptyError shows the password prompt; for
                    // example, a load that returned EmptyError puts JobContentViewer into the
                    // border instead.
                    JobContentBorder.Child = app.JobItems.ResponseCode != ResponseCode.EmptyError
                        ? (UserControl)new EnterAppPasswordControl() {
                            VerticalAlignment = VerticalAlignment.Center,
                            HorizontalAlignment = HorizontalAlignment.Center,
                            Margin = new Thickness(12, 0, 12, 0),
                        }
                        : JobContentViewer;
                    app.IsLoaded = true;
                    // Service watching begins only after a job list load has completed.
                    app.ServiceMonitor.StartWatch();
                }));
        }

        protected Timer UiUpdaterTimes { get; private set; }

        private static NLog.Logger Log => NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Runs on a thread-pool timer thread with this window as state; Invoke blocks that thread
        /// until the title binding is re-read at ApplicationIdle priority.
        /// </summary>
        private void OnTimerUiUpdate(Object state) {
            var window = state as Window;
            window.Dispatcher.Invoke(() => {
                // UpdateTarget re-reads the binding source, so the title refreshes even without a
                // change notification.
                window.GetBindingExpression(Window.TitleProperty)?.UpdateTarget();
            }, DispatcherPriority.ApplicationIdle);
        }

        /// <summary>
        /// Double-checked creation: the unlocked check skips the lock once the control exists, and
        /// the check inside the lock stops two threads from each creating one.
        /// </summary>
        private CommonBackupJobSettingsControl BackupJobSettingsControl {
        get {
            if (null == _backupJobSettingsControl) {
                lock (_syncRoot) {
                    if (null == _backupJobSettingsControl) {
                        _backupJobSettingsControl = new CommonBackupJobSettingsControl();
                    }
                }
            }

            return _backupJobSettingsControl;
        }
    }

        /// <summary>
        /// Same lazy pattern; Dispose releases this control.
        /// </summary>
        private RestoreJobSettingsControl RestoreJobSettingsControl {
        get {
            if (null == _restoreJobSettingsControl) {
                lock (_syncRoot) {
                    if (null == _restoreJobSettingsControl) {
                        _restoreJobSettingsControl = new RestoreJobSettingsControl();
                    }
                }
            }

            return _restoreJobSettingsControl;
        }
    }

        /// <summary>
        /// Same lazy pattern for maintenance jobs.
        /// </summary>
        private MaintenanceJobSettingsControl MaintenanceJobSettingsControl {
        get {
            if (null == _maintenanceJobSettingsControl) {
                lock (_syncRoot) {
                    if (null == _maintenanceJobSettingsControl) {
                        _maintenanceJobSettingsControl = new MaintenanceJobSettingsControl();
                    }
                }
            }

            return _maintenanceJobSettingsControl;
        }
    }

        /// <summary>
        /// Reacts only to OpenedJob changes and puts the matching settings control into
        /// JobContentViewer on the UI thread.
        /// </summary>
        private void JobItemsOnPropertyChanged(Object sender,
            PropertyChangedEventArgs propertyChangedEventArgs) {
            if (propertyChangedEventArgs.PropertyName == nameof(JobItemsModel.OpenedJob)) {
                Dispatcher.Invoke(() => {
                    var jobItems = sender as JobItemsModel;
                    System.Windows.Controls.Control control;
                    // The control is chosen from SelectedJob's job type: SqlBakup and
                    // AdvancedBackup share the backup control, SqlRestore and Maintenance get
                    // their own, and any other value throws.
                    switch (jobItems.SelectedJob.JobType.Value) {
                        case Net.Tortevik.PRINORA.Context.Model.Job.JobType.SqlBakup:
                        case Net.Tortevik.PRINORA.Context.Model.Job.JobType.AdvancedBackup:
                            control = BackupJobSettingsControl;
                            break;
                        case Net.Tortevik.PRINORA.Context.Model.Job.JobType.SqlRestore:
                            control = RestoreJobSettingsControl;
                            break;
                        case Net.Tortevik.PRINORA.Context.Model.Job.JobType.Maintenance:
                            control = MaintenanceJobSettingsControl;
                            break;
                        default:
                            throw new InvalidEnumArgumentException(nameof(JobType),
                                (Int32) jobItems.OpenedJob.JobType.Value, typeof(JobType));
                    }

                    // The new DataContext is set before the swap so the control shows the opened
                    // job as soon as it appears.
                    control.DataContext = jobItems.OpenedJob;
                    // When the job type changes, the outgoing control's DataContext is cleared so
                    // it stops binding to the previous job; the same control reopened for another
                    // job keeps its new context.
                    if (JobContentViewer.Content is UserControl c && c != control) {
                        c.DataContext = null;
                    }
                    JobContentViewer.Content = control;
                }, DispatcherPriority.ApplicationIdle);
            }
        }

        /// <summary>
        /// Messages may arrive off the UI thread; Invoke shows the box on it and blocks the raising
        /// thread until the user closes it.
        /// </summary>
        private void AppModel_OnUserMessage(object sender, UserMessageEventArgs e) {
            Dispatcher.Invoke(() => {
                MessageBox.Show(e.Message, Title, MessageBoxButton.OK, e.MessageBoxImage);
            });
        }

        /// <summary>
        /// Shows a modal wait window before an update; Invoke blocks the caller until that dialog
        /// closes.
        /// </summary>
        private void UpdateController_BeforeUpdate(object sender, EventArgs e) {
            Dispatcher.Invoke(DispatcherPriority.Background,
                new Action(()=> {
                    var win = new WaitStartUpdateWindow {
                        Owner = GetWindow(this),
                        DataContext = (DataContext as AppModel)?.LicenseState.About ?? new AppAboutModel()
                    };
                    win.ShowDialog();
            }));
        }

        /// <summary>
        /// Warns when the start result reports a missing database or destination list, otherwise
        /// opens the job's log window, then refreshes the clicked job's run status from the
        /// service.
        /// </summary>
        private void JobsController_JobRunningThatUserClicked(object sender, BackupRoutedEventArgs e)
        {
            Dispatcher.Invoke(DispatcherPriority.Normal,
                new Action(() =>
                {
                    switch (e.StartState)
                    {
                        case JobStartManuallyResultState.StartListNull:
                            MessageBox.Show(Resource.Ui_StartEmptyDbListErrorMessage,
                                            Title,
                                            MessageBoxButton.OK, MessageBoxImage.Exclamation);
                            break;
                        case JobStartManuallyResultState.DestinationListNull:
                            MessageBox.Show(Resource.Ui_StartEmptyDestinationListErrorMessage,
                                            Title,
                                            MessageBoxButton.OK, MessageBoxImage.Exclamation);
                            break;
                        case JobStartManuallyResultState.DestinationAndDestinationListNull:
                            MessageBox.Show(Resource.Ui_StartEmptyDestinationAndDestinationListErrorMessage,
                                            Title,
                                            MessageBoxButton.OK, MessageBoxImage.Exclamation);
                            break;
                        default:
                            // The factory builds the details model and JobLogWindow for this job
                            // and backup id.
                            JobExecLogItemsControl.JobLog.OpenWindow(e.BackupId, () => {
                                var logItemViewModel = Net.Tortevik.PRINORA.Context.Model.JobDetailLog.JobLog.JobLogDetailsBaseModel.CreateInstanse(e.JobId, e.BackupId);
                                return new JobLogWindow(logItemViewModel);
                            });
                            break;
                    }
                    // The job list is fetched synchronously on the UI thread after every branch,
                    // warnings included; the password is passed as plain text, or null when none
                    // is set.
                    var info =
                            AppModel.Instance.AppController.ChannelHandler.ClientService.
                            GetAllJobs(AppModel.Instance.AppPassword?.ToPlainString());

                    // The response code is stored whether or not the clicked job is found.
                    AppModel.Instance.JobItems.ResponseCode = info.Code;

                    // Only the clicked job is updated, and nothing changes if the service list
                    // lacks it; First below throws if the local Jobs list lacks a job the service
                    // returned.
                    var shortInfo = info.Value.FirstOrDefault(info1 => info1.JobId == e.JobId);
                    if (shortInfo != null)
                    {
                        AppModel.Instance.JobItems.Jobs.First(model => model.JobId == e.JobId).JobRunStatus = shortInfo.JobStatus.ToApplicationModel();
                    }
                }));
        }

        /// <summary>
        /// Attached when the first ping failed; acts once ServiceStatus becomes Started, then
        /// detaches itself so this subscription triggers the loads at most once.
        /// </summary>
        private void OffServiceStateOnPropertyChanged(object sender, PropertyChangedEventArgs eventArgs) {
            var appModel = AppModel.Instance;
            if (eventArgs.PropertyName == "ServiceStatus") {
                if (appModel.ServiceMonitor.ServiceStatus.Value == ServiceStatus.Started) {
                    appModel.ServiceMonitor.PropertyChanged -= OffServiceStateOnPropertyChanged;
                    var t = new Task(() => {
                        // Started comes as the service begins; its channel opens some seconds later.
                        for (var i = 0; i < 60 && !ServiceHandler.PingService(); i++) Thread.Sleep(1000);
                        // After at most 60 one-second pings the loads run whether or not the last
                        // ping succeeded; the lock and the empty Jobs check stop a second run from
                        // reloading jobs that are already present. Jobs load before the license
                        // here.
                        lock (appModel.JobItems.LoadJobItemsCommand) {
                            if (appModel.JobItems.Jobs.Count == 0) {
                                appModel.JobItems.LoadJobItemsCommand.Execute(appModel.JobItems);
                                appModel.LicenseState.UpdateLicenseCommand.Execute(null);
                                appModel.JobCommonSettings.LoadJobCommonSettingsCommand.Execute(null);
                                appModel.DownAlert.LoadCommand.Execute(null);
                                appModel.DownAlert.SetAutoSave();
                            }
                        }
                    });
                    // Faults from the wait or the loads are reported through App.ShowErrorMessage.
                    t.ContinueWith(x => {
                        if (x.Exception != null) {
                            App.ShowErrorMessage(x.Exception);
                        }
                    }, TaskContinuationOptions.OnlyOnFaulted);
                    t.Start();
                }
            }
        }

        /// <summary>
        /// Detaches controller handlers, disposes both channel handlers and saves the window
        /// bounds.
        /// </summary>
        private void MainWindow_OnClosed(object sender, EventArgs e) {
            var model = AppModel.Instance;
            model.AppController.JobsController.JobRunningThatUserClicked -= JobsController_JobRunningThatUserClicked;
            model.AppController.UpdateController.BeforeUpdate -= UpdateController_BeforeUpdate;
            model.AppController.ChannelHandler.Dispose();
            model.AppController.LongRequestChannelHandler.Dispose();
            // sender is this window; SaveBounds reads its state and size, so it runs here, on
            // close.
            SaveBounds(sender as MainWindow);
        }
        private void ExitMenuItem_OnClick(object sender, RoutedEventArgs e) {
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Moves the ads subscription from the old AppModel to the new one, so only the current
        /// model's ads changes reach this window.
        /// </summary>
        private void MainWindow_OnDataContextChanged(Object sender, DependencyPropertyChangedEventArgs e) {
            if (e.OldValue is AppModel oldValue) {
                DropDataContext(oldValue);
            }
            if (e.NewValue is AppModel newValue) {
                SetDataContext(newValue);
            }
        }

        private void SetDataContext(AppModel dataContext) {
            dataContext.Ads.PropertyChanged += AdsOnPropertyChanged;
            // Ads are requested right after subscribing, so a Content change that the request
            // produces reaches AdsOnPropertyChanged.
            dataContext.Ads.RequestAdsCommand.Execute(true);
        }

        private void DropDataContext(AppModel dataContext) {
            dataContext.Ads.PropertyChanged -= AdsOnPropertyChanged;
        }

        /// <summary>
        /// Shows a saving placeholder while the window closes; replacing the border's child takes
        /// the job content out of the visual tree.
        /// </summary>
        private void MainWindow_OnClosing(Object sender, CancelEventArgs e) {
            JobContentBorder.Child = new LoadingProgressControl() {
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                Margin = new Thickness(12, 0, 12, 0),
                DataContext = Resource.Ui_SavingLabel
            };
        }

        /// <summary>
        /// Runs the migration executable with an import argument for the chosen file; when the
        /// executable is not found, a warning names it.
        /// </summary>
        private void ImportOnClick(Object sender, RoutedEventArgs e) {
            if (File.Exists(PrinoraMigrationFileName)) {
                var dialog = new OpenFileDialog {
                    DefaultExt = ".jobx",
                    Filter = "JobX Files (*.jobx,*.mjobx)|*jobx;",
                };
                if (dialog.ShowDialog() == true) {
                    // Quotes keep a path with spaces together as a single argument.
                    var arg = "-import \"" + dialog.FileName + "\"";
                    // Started without waiting for it to exit; the using disposes only the Process
                    // handle.
                    using (Process.Start(PrinoraMigrationFileName, arg)) {
                    }
                }
            }
            else {
                MessageBox.Show(this, string.Format(Resource.Ui_NotExistPrinoraMigrationMessage, PrinoraMigrationFileName), Title,
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }

        private void AboutMenuItem_OnClick(Object sender, RoutedEventArgs e) {
            // Falls back to an empty AppAboutModel when the DataContext is not an AppModel or has
            // no about data.
            var about = (DataContext as AppModel)?.LicenseState.About;
            
            new AboutWindow() {
                Owner = this,
                DataContext = about ?? new AppAboutModel()
            }.ShowDialog();
        }

        private void LicenseMenuItem_OnClick(Object sender, RoutedEventArgs e) {
            // The license window is disposed after its modal dialog closes.
            using (var win = new LicenseWindow()) {
                win.Owner = this;
                win.DataContext = AppModel.Instance.LicenseState;
                win.ShowDialog();
            }
        }

        private void CheckForUpdateMenuItem_OnClick(Object sender, RoutedEventArgs e) {
            new UpdateWindow {
                DataContext = AppModel.Instance.UpdateCheck,
                Owner = GetWindow(this),
            }.ShowDialog();
        }

        /// <summary>
        /// A maximized window stores NaN for position and size plus Maximized=true, so LoadBounds
        /// keeps the default placement and only maximizes; any other state stores the current Top,
        /// Left, Height and Width.
        /// </summary>
        private static void SaveBounds(Window window) {
            var logger = Log;
            logger.Debug("{0}. Begin.", "SaveBounds");
            try {
                if (window.WindowState == WindowState.Maximized) {
                    Settings.Default.Top = Double.NaN;
                    Settings.Default.Left = Double.NaN;
                    Settings.Default.Height = Double.NaN;
                    Settings.Default.Width = Double.NaN;
                    Settings.Default.Maximized = true;
                }
                else {
                    Settings.Default.Top = window.Top;
                    Settings.Default.Left = window.Left;
                    Settings.Default.Height = window.Height;
                    Settings.Default.Width = window.Width;
                    Settings.Default.Maximized = false;
                }
                // A failure while saving is logged and not rethrown, so it cannot stop the window
                // from closing.
                Settings.Default.Save();
            }
            catch (Exception e) {
                logger.Error(e, "SaveBounds");
            }
            logger.Debug("{0}. Return.", "SaveBounds");
        }

        /// <summary>
        /// Returns true when bounds were applied or a corrupt settings file was deleted and reset;
        /// error is set only when a configuration error could not be recovered.
        /// </summary>
        private static Boolean LoadBounds(Window window, out Exception error) {
            var logger = Log;
            logger.Debug("{0}. Begin.", nameof(LoadBounds));
            Boolean result;
            try {
                // A Top of NaN or 0 skips restoring position and size, so the window keeps its
                // XAML placement; for example, after a maximized close Top is NaN and only the
                // maximized state below is applied.
                if (!Double.IsNaN(Settings.Default.Top) && Settings.Default.Top != 0) {
                    window.Top = Settings.Default.Top;
                    window.Left = Settings.Default.Left;
                    window.Height = Settings.Default.Height;
                    window.Width = Settings.Default.Width;
                }

                if (Settings.Default.Maximized) {
                    window.WindowState = WindowState.Maximized;
                }

                error = null;
                result = true;
            }
            catch (ConfigurationErrorsException exception) {
                logger.Error(exception, nameof(LoadBounds));
                // The file name may sit on the exception or on an inner
                // ConfigurationErrorsException; without an existing file nothing can be repaired,
                // and the error is returned.
                var fileName = exception.Filename ?? (exception.InnerException as ConfigurationErrorsException)?.Filename;
                if (!String.IsNullOrEmpty(fileName) && File.Exists(fileName)) {
                    var fileInfo = new FileInfo(fileName);
                    // The watcher is created before the delete so a deletion that finishes later
                    // is still seen; WaitForChanged waits at most 30000 ms, and only if the file
                    // still exists.
                    using (var watcher = new FileSystemWatcher(fileInfo.Directory.FullName, fileInfo.Name)) {    
                        File.Delete(fileName);
                        if (File.Exists(fileName)) {
                            watcher.WaitForChanged(WatcherChangeTypes.Deleted, 30000);
                        }
                    }
                    try {
                        // Restores default settings once the bad file is gone; the saved bounds
                        // are not re-applied in this call.
                        Settings.Default.Reset();
                        error = null;
                        result = true;
                    }
                    catch (Exception e) {
                        logger.Error(e, $"{nameof(LoadBounds)}. Failed to reset the appliction local configuration");
                        error = e;
                        result = false;
                    }
                }
                else {
                    error = exception;
                    result = false;
                }
            }
            catch (Exception e) {
                logger.Error(e, nameof(LoadBounds));
                error = null;
                result = false;
            }
            logger.Debug("{0}. Return: \"{1}\".", nameof(LoadBounds), result);
            return result;
        }

        private void ImportConfigurationMenuItemOnClick(Object sender, RoutedEventArgs e) {
            new ConfigurationManagerWindow() {
                Owner = GetWindow(this),
            }.ShowDialog();
        }
        /// <summary>
        /// Handles only Content changes; if SetAds throws, the ads area is emptied.
        /// </summary>
        private void AdsOnPropertyChanged(Object sender, PropertyChangedEventArgs e) {
            var logger = Log;
            logger.Debug(@"{0}. Begin. PropertyName: ""{1}"".", nameof(AdsOnPropertyChanged), e.PropertyName);
            if (e.PropertyName == nameof(AdsModel.Content)) {
                var control = AdsControl;
                try {
                    var adsModel = sender as AdsModel;
                    SetAds(adsModel);
                }
                catch (Exception exception) {
                    logger.Error(exception, nameof(AdsOnPropertyChanged));
                    control.Content = null;
                }
            }
            logger.Debug("{0}. Return.", nameof(AdsOnPropertyChanged));
        }

        private void SetAds(AdsModel adsModel) {
            var logger = Log;
            logger.Debug("{0}. Begin. AdsModel: \"{1}\".", nameof(SetAds), adsModel);
            try {
                var content = adsModel.Content;
                logger.Debug(@"{0}. Content: ""{1}"".", nameof(AdsOnPropertyChanged), content);
                var control = AdsControl;                   
                // Null or empty content clears the ads area; otherwise the string is parsed as
                // XAML on the control's dispatcher. Both are queued, so this method returns before
                // the content changes.
                if (string.IsNullOrEmpty(content)) {
                    control.Dispatcher.BeginInvoke((Delegate) new Action(() => {
                        control.Content = null;
                    }));
                }
                else {
                    control.Dispatcher.BeginInvoke((Delegate)new Action(() => {
                        try {
                            // A parsed result that is not a DependencyObject becomes null, which
                            // also leaves the area empty; a parse exception is logged and clears
                            // it.
                            var o = XamlReader.Parse(content) as DependencyObject;
                            control.Content = o;
                        }
                        catch (Exception e) {
                            logger.Error(e, "{0}. Can't show ads control.", nameof(SetAds));
                            control.Content = null;
                        }
                    }));                  
                }
            }
            catch (Exception e) {
                logger.Error(e, nameof(SetAds));
                // Rethrown so AdsOnPropertyChanged can log it and clear the control.
                throw;
            }
            logger.Debug("{0}. Return.", nameof(SetAds));
        }

        /// <summary>
        /// Sets the license alert flag on the bound model to false.
        /// </summary>
        private void LicenseAlertCloseButton_OnClick(object sender, RoutedEventArgs e) {
            (this.DataContext as AppModel).LicenseState.Alert = false;
        }

        private void JobItemsControl_Loaded(object sender, RoutedEventArgs e) {

        }

        /// <summary>
        /// Hands the job list to the backup control's inner settings control, creating the shared
        /// backup control first if no job has opened it yet.
        /// </summary>
        private void NewJobButton_OnClick(object sender, RoutedEventArgs e) {
            BackupJobSettingsControl.BackupJobSettingsControl.CustomizeNewJob(AppModel.Instance.JobItems);
        }

        private void AdvancedLogManager_OnClick(object sender, RoutedEventArgs e) {
            // The log manager window is disposed after its modal dialog closes; the proxy settings
            // window below is handled the same way.
            using (var wnd = new LogManagerWindow {
                Owner = GetWindow(this)
            }) {
                wnd.ShowDialog();
            }
        }

        private void ProxySettingsMenuItem_OnClick(object sender, RoutedEventArgs e) {
            using (var wnd = new ProxySettingsWindow {
                Owner = GetWindow(this)
            }) {
                wnd.ShowDialog();
            }
        }

        private void AppOptionsMenuItem_OnClick(object sender, RoutedEventArgs e) {
            new AppOptionsWindow {
                Owner = this
            }.ShowDialog();
        }

        private void MainWindow_OnUnloaded(object sender, RoutedEventArgs e) {
            // Null-conditional because the timer exists only after the Loaded handler has run.
            UiUpdaterTimes?.Dispose();
        }

        /// <summary>
        /// Releases the lazily created restore control; the backup and maintenance controls are not
        /// disposed here.
        /// </summary>
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// With disposing false, nothing is released.
        /// </summary>
        protected virtual void Dispose(Boolean disposing) {
            if (disposing) {
                _restoreJobSettingsControl?.Dispose();
                _restoreJobSettingsControl = null;
            }
        }
    }
}
