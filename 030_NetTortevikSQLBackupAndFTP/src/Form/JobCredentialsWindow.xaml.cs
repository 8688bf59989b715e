/*
 * Drives a WPF dialog for choosing, editing, testing and saving credentials held by a
 * CredentialsModel that is set as the DataContext. When a model arrives, the window subscribes to
 * its property changes and to its load, save and test command events, and drops those
 * subscriptions from the previous model. On first render, or on a model change after that, the
 * load command runs on a background task, and the loaded list then gets a selection. The password
 * box is synchronised with the selected item by hand in both directions, and saving sets
 * DialogResult to true.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Net.Tortevik.PRINORA.Context.Model.Common;
using Net.Tortevik.PRINORA.Context.Model.JobCredentials;
using Net.Tortevik.PRINORA.Context.Model.JobCredentials.Commands;
using Net.Tortevik.PRINORA.Context.Resources;
using Net.Tortevik.SQLBackupAndFTP.Control.Common;
using Net.Tortevik.SQLBackupAndFTP.Form.SimpleForm;
using Net.Tortevik.SQLBackupAndFTP.Form.Tools;
using Net.Tortevik.DorneDex.Tools;
using NLog;

namespace Net.Tortevik.SQLBackupAndFTP.Form
{
    /// <summary>
    /// Interaction logic for JobCredentialsWindow.xaml
    /// </summary>
    public partial class JobCredentialsWindow : Window
    {
        /// <summary>
        /// Makes credentials load only once per showing of the window; OnClosed clears it again.
        /// </summary>
        private bool _shown;

        /// <summary>
        /// Id of the credentials to select after a load. It changes when the caller sets
        /// CurrentCredentialsId, when the selection changes, and when the selected item's Id
        /// changes.
        /// </summary>
        private long? _currentCredentialsId;

        public JobCredentialsWindow()
        {
            var logger = Log;

            logger.Debug("{0}. Before InitializeComponent.", nameof(JobCredentialsWindow));

            InitializeComponent();

            logger.Debug("{0}. After InitializeComponent.", nameof(JobCredentialsWindow));
        }

        private void JobCredentialsWindow_OnSourceInitialized(object sender, EventArgs e)
        {
            this.RemoveIcon();
        }

        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);

            // Later data context changes start their own load while this flag is set, so this path
            // covers only the first render.
            if (!_shown)
            {
                _shown = true;
                LoadCredentials();
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            _shown = false;
        }

        /// <summary>
        /// If the list is already loaded, a matching item is selected at once; otherwise
        /// DataContextOnLoaded uses the stored id after loading. Setting an id that matches no item
        /// leaves the selection unchanged.
        /// </summary>
        public long? CurrentCredentialsId
        {
            get { return _currentCredentialsId; }
            set
            {
                if(_currentCredentialsId != value)
                {
                    _currentCredentialsId = value;
                    if(this.DataContext is CredentialsModel dataContext && _currentCredentialsId.HasValue)
                    {
                        // Items whose Id is null are skipped, so they can never be picked by id.
                        var newItem = dataContext.CredentialsCollection.FirstOrDefault(x => x.Id != null && x.Id.Value == _currentCredentialsId.Value);
                        if(null != newItem)
                            dataContext.SelectedCredentialsItem = newItem;
                    }
                }
            }
        }

        /// <summary>
        /// Runs the load command on a pool task, with the DataContext at call time as its state. A
        /// one-shot AfterExecute handler then selects the first item when nothing is selected yet.
        /// </summary>
        private void LoadCredentials()
        {
            Log.Debug(nameof(LoadCredentials));

            var task = new Task(x =>
            {
                // If the DataContext is not a CredentialsModel, the task does nothing.
                if(x is CredentialsModel dataContext)
                {
                    dataContext.LoadCredentialsCommand.AfterExecute += afterExec;
                    dataContext.LoadCredentialsCommand.Execute(null);
                }

                void afterExec(object sender, CommandEventArgs args)
                {
                    // The handler removes itself first, so repeated loads do not stack handlers.
                    dataContext.LoadCredentialsCommand.AfterExecute -= afterExec;
                    // The handler may run on the task's thread, so the selection change is queued
                    // to the UI thread.
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if(dataContext.SelectedCredentialsItem == null && dataContext.CredentialsCollection.Count > 0)
                            dataContext.SelectedCredentialsItem = dataContext.CredentialsCollection[0];
                    }));
                }

            }, this.DataContext);
            // Only a faulted task reaches this point, and its exception is shown to the user.
            task.ContinueWith(x =>
            {
                if (x.Exception != null)
                    App.ShowErrorMessage(x.Exception);
            }, TaskContinuationOptions.OnlyOnFaulted);
            task.Start();
        }

        /// <summary>
        /// Unhooks the old model before hooking the new one. If the window is already shown, it
        /// reloads, because OnContentRendered will not load again.
        /// </summary>
        private void JobCredentialsWindow_OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Log.Debug("JobCredentialsWindow_OnDataContextChanged");

            if (e.OldValue is CredentialsModel)
                DropDataContext((CredentialsModel)e.OldValue);
            if (e.NewValue is CredentialsModel)
            {
                SetDataContext((CredentialsModel)e.NewValue);

                if (_shown)
                    LoadCredentials();
            }
        }

        /// <summary>
        /// Every subscription here has a matching removal in DropDataContext; keep the two methods
        /// in step when adding events.
        /// </summary>
        private void SetDataContext(CredentialsModel dataContext)
        {
            dataContext.PropertyChanging += DataContextOnPropertyChanging;
            dataContext.PropertyChanged += DataContextPropertyChanged;

            dataContext.LoadCredentialsCommand.AfterExecute += DataContextOnLoaded;
            dataContext.SaveCredentialsCommand.AfterExecute += DataContextOnSaved;

            dataContext.TestCredentialsCommand.BeforeExecute += TestCredentialsCommandOnBeforeExecute;
            dataContext.TestCredentialsCommand.AfterExecute += TestCredentialsCommandOnAfterExecute;
            dataContext.TestCredentialsCommand.Error += TestCredentialsCommandOnError;
        }

        /// <summary>
        /// Stops a replaced model from calling back into this window.
        /// </summary>
        private void DropDataContext(CredentialsModel dataContext)
        {
            dataContext.LoadCredentialsCommand.AfterExecute -= DataContextOnLoaded;
            dataContext.SaveCredentialsCommand.AfterExecute -= DataContextOnSaved;
            dataContext.PropertyChanged -= DataContextPropertyChanged;
            dataContext.PropertyChanging -= DataContextOnPropertyChanging;

            dataContext.TestCredentialsCommand.BeforeExecute -= TestCredentialsCommandOnBeforeExecute;
            dataContext.TestCredentialsCommand.AfterExecute -= TestCredentialsCommandOnAfterExecute;
            dataContext.TestCredentialsCommand.Error -= TestCredentialsCommandOnError;
        }

        /// <summary>
        /// Replaces the command parameter, a credentials item, with a CredentialsTestArgsModel
        /// whose result starts as null; the after and error handlers rely on that type. The
        /// progress window is opened through BeginInvoke, so this handler returns and the test can
        /// proceed while the modal dialog shows.
        /// </summary>
        private void TestCredentialsCommandOnBeforeExecute(object sender, CommandEventArgs e)
        {
            var logger = Log;
            logger.Debug("{0}. Args: \"{1}\"", nameof(TestCredentialsCommandOnBeforeExecute), e);
            try
            {
                // A parameter of another type becomes null here and is still wrapped.
                var credentialsItem = e.Parameter as CredentialsItemModel;
                var args = new CredentialsTestArgsModel(credentialsItem)
                {
                    IsSucces = null
                };
                e.Parameter = args;
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    var window = new JobCredentialsTestProgressWindow
                    {
                        Owner = this,
                        TestArgs = args
                    };
                    window.ShowDialog();
                }));
            }
            catch (Exception ex)
            {
                logger.Error(ex, nameof(TestCredentialsCommandOnBeforeExecute));
                // Logged and rethrown, so the command's own error handling still sees the failure.
                throw;
            }
            logger.Debug("{0}. Return", nameof(TestCredentialsCommandOnBeforeExecute));
        }

        private void TestCredentialsCommandOnAfterExecute(object sender, CommandEventArgs e)
        {
            // A result is reported only when the test was not cancelled and a success value was
            // recorded; null means no outcome.
            if (e.Parameter is CredentialsTestArgsModel args && !args.IsCancelled 
                && args.IsSucces.HasValue)
            {
                var isSuccess = args.IsSucces.Value;
                // The outcome is copied before queueing so the message reflects the value at
                // completion.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    const bool ok = true;
                    if (isSuccess == ok)
                    {
                        MessageBox.Show(this, 
                            string.Format(Resource.Ui_SqlTestSuccessfullyMessage1, 
                                args.CredentialsItem?.Name),
                            this.Title, MessageBoxButton.OK, 
                            MessageBoxImage.Asterisk);
                    }
                    else
                    {
                        MessageBox.Show(this,
                            string.Format(Resource.Ui_SqlTestFailedMessage2,
                                args.CredentialsItem?.Name, args.ErrorMessage),
                            this.Title, MessageBoxButton.OK,
                            MessageBoxImage.Hand);
                    }
                }));
            }
        }

        /// <summary>
        /// Reports the exception as a failure and marks it handled. For a cancelled test, nothing
        /// is shown and the error is left unhandled.
        /// </summary>
        private void TestCredentialsCommandOnError(object sender, CommandErrorEventArgs e)
        {
            if (e.Parameter is CredentialsTestArgsModel args && !args.IsCancelled)
            {
                Dispatcher.BeginInvoke(new Action(() =>
                    {
                        MessageBox.Show(this,
                            string.Format(Resource.Ui_SqlTestFailedMessage2,
                                args.CredentialsItem?.Name, e.Error?.Message),
                            this.Title, MessageBoxButton.OK,
                            MessageBoxImage.Hand);
                    }));
                e.IsHandled = true;
            }
        }

        private void DataContextOnSaved(object sender, EventArgs e)
        {
            // Setting DialogResult closes the window when it was opened with ShowDialog.
            this.DialogResult = true;
        }

        /// <summary>
        /// Restores the selection after a load, with a fallback order. Example: if the stored id is
        /// 7 and no item has Id 7, the first item with ServerName "." is chosen, else the first
        /// item. Without a stored id it does nothing, and the one-shot handler in LoadCredentials
        /// picks the first item.
        /// </summary>
        private void DataContextOnLoaded(object sender, EventArgs e)
        {
            Log.Debug("DataContextOnLoaded");

            var currentId = _currentCredentialsId;
            if(currentId.HasValue)
            {
                var command = sender as LoadCredentialsCommand;
                var dataContext = command.Credentials;
                
                var selectedItem = dataContext.CredentialsCollection.FirstOrDefault(x => x.Id != null && x.Id.Value == currentId.Value) ??
                                   dataContext.CredentialsCollection.FirstOrDefault(x => x.ServerName == ".") ??
                                   dataContext.CredentialsCollection.FirstOrDefault();
                if (null != selectedItem)
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        dataContext.SelectedCredentialsItem = selectedItem;
                    }));
            }
        }

        /// <summary>
        /// Unsubscribes from the outgoing item before the swap, so only the current selection is
        /// watched.
        /// </summary>
        private void DataContextOnPropertyChanging(object sender, PropertyChangingEventArgs e)
        {
            if (e.PropertyName == nameof(CredentialsModel.SelectedCredentialsItem))
            {
                var oldValue = (sender as CredentialsModel).SelectedCredentialsItem;
                if (oldValue != null)
                    oldValue.PropertyChanged -= SelectedCredentialsItemPropertyChanged;
            }
        }

        /// <summary>
        /// Records the new id, copies the window's flag onto the item, subscribes to its changes
        /// and refreshes the warning; a null selection clears the id.
        /// </summary>
        private void DataContextPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(CredentialsModel.SelectedCredentialsItem))
            {
                var newValue = (sender as CredentialsModel).SelectedCredentialsItem;
                _currentCredentialsId = newValue?.Id;
                if (newValue != null)
                {
                    newValue.DemandingIntegratedSecurity = this.DemandingIntegratedSecurity;
                    newValue.PropertyChanged += SelectedCredentialsItemPropertyChanged;
                }
                UpdateDemandingIntegratedSecurity(newValue);
            }
        }

        private void SelectedCredentialsItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if(e.PropertyName == nameof(CredentialsItemModel.Id))
            {
                var selectedItemModel = sender as CredentialsItemModel;
                // Keeps the stored id in step when the selected item's Id changes.
                _currentCredentialsId = selectedItemModel.Id;
            }
            else if (this.DemandingIntegratedSecurity)
            { 
                // Only user name and password affect the warning, so other properties are ignored.
                if(e.PropertyName == nameof(CredentialsItemModel.UserName) || 
                   e.PropertyName == nameof(CredentialsItemModel.Password))
                {
                    var selectedItemModel = sender as CredentialsItemModel;
                    UpdateDemandingIntegratedSecurity(selectedItemModel);
                }
            }
        }

        /// <summary>
        /// Example: with the flag on, UserName "sa" and an empty Password, the border is Visible.
        /// Hidden rather than Collapsed keeps its layout space.
        /// </summary>
        private void UpdateDemandingIntegratedSecurity(CredentialsItemModel model)
        {
            TopInfoBorder.Visibility = DemandingIntegratedSecurity &&
                                       (string.IsNullOrEmpty(model?.UserName) || string.IsNullOrEmpty(model?.Password))
                ? Visibility.Visible
                : Visibility.Hidden;
        }

        private void Selector_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// A logger is looked up on each access; the constructor keeps it in a local to avoid
        /// repeated lookups.
        /// </summary>
        private static NLog.Logger Log => NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// PasswordBox.Password cannot be bound, so when the box's DataContext changes, the item
        /// subscription moves, the password is copied in and the box is validated.
        /// </summary>
        private void PasswordBox_OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is CredentialsItemModel oldModel)
                oldModel.PropertyChanged -= OnSelectedItemPropertyChanged;
            if (e.NewValue is CredentialsItemModel newModel)
            {
                newModel.PropertyChanged += OnSelectedItemPropertyChanged;
                PasswordBox.Password = newModel.Password;
                PasswordBoxExt.ValidatePasswordBox(PasswordBox, nameof(CredentialsItemModel.Password));
            }
        }

        private void OnSelectedItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(CredentialsItemModel.Password))
            {
                var selectedItemModel = sender as CredentialsItemModel;
                // Writing only on a real difference stops a loop, because setting the box raises
                // PasswordChanged, which writes back to the model.
                if (selectedItemModel.Password != PasswordBox.Password)
                    PasswordBox.Password = selectedItemModel.Password;
            }
        }

        private void PasswordBox_OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            var passwordControl = sender as PasswordBox;
            if (passwordControl.DataContext is CredentialsItemModel contextModel)
            {
                // Pushes typed text into the model, then revalidates the box against the model's
                // Password rules.
                contextModel.Password = passwordControl.Password;
                PasswordBoxExt.ValidatePasswordBox(passwordControl, nameof(CredentialsItemModel.Password));
            }
        }

        /// <summary>
        /// Set by the caller before items are selected. It is copied onto each newly selected item,
        /// so changing it later affects the current item only after the next selection change.
        /// </summary>
        public bool DemandingIntegratedSecurity { get; set; }
    }
}
