/*
 * Code-behind for a dialog that lists a DatabaseItemsModel's databases for selection. Loading runs
 * through the model's LoadDatabasesCommand on a background task, first when content is rendered
 * and again whenever the DataContext is replaced after that. When a load finishes with a system
 * database selected, the show-system-databases check box is turned on. Select All respects that
 * check box, while Select None clears every database.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Net.Tortevik.PRINORA.Context.Model.Common;
using Net.Tortevik.PRINORA.Context.Model.Job.JobInfo.Dbms;
using Net.Tortevik.PRINORA.Context.Model.Job.JobInfo.Dbms.Command;
using Net.Tortevik.SQLBackupAndFTP.Form.Tools;

namespace Net.Tortevik.SQLBackupAndFTP.Form
{
    /// <summary>
    /// Interaction logic for SelectDatabasesWindow.xaml
    /// </summary>
    public partial class SelectDatabasesWindow
    {
        bool _shown;

        public SelectDatabasesWindow()
        {
            InitializeComponent();
        }

        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);
            // _shown allows one load per showing, and OnClosed resets it so a reused window loads
            // again.
            if (_shown == false)
            {
                _shown = true;

                if (DataContext != null)
                {
                    LoadDatabases();
                }
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            _shown = false;
        }

        void SelectDatabasesWindow_OnSourceInitialized(object sender, EventArgs e)
        {
            this.DisableWindowButton(WindowTools.WindowButton.Minimize);
            this.RemoveIcon();
        }

        void LoadDatabases()
        {
            // The DataContext is captured as the task's state when the task is created, so a later
            // DataContext change does not affect this run; a non-model state makes the task do
            // nothing.
            var loadDatabases = new Task(model => (model as DatabaseItemsModel)?.LoadDatabasesCommand.Execute(null), DataContext);
            // The continuation runs only on fault and passes the task's AggregateException to
            // App.ShowErrorMessage.
            loadDatabases.ContinueWith(x => { if (x.Exception != null) { App.ShowErrorMessage(x.Exception); } }, TaskContinuationOptions.OnlyOnFaulted);

            loadDatabases.Start();
        }


        void SelectDatabasesWindow_OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var oldModel = e.OldValue as DatabaseItemsModel;
            if (oldModel != null)
            {
                oldModel.LoadDatabasesCommand.AfterExecute -= LoadDatabasesCommandOnAfterExecute;
            }

            var newModel = e.NewValue as DatabaseItemsModel;
            if (newModel != null)
            {
                newModel.LoadDatabasesCommand.AfterExecute += LoadDatabasesCommandOnAfterExecute;
                // Before the first render the load is left to OnContentRendered, which keeps the
                // new model from loading twice.
                if (_shown)
                {
                    LoadDatabases();
                }
            }
        }

        void LoadDatabasesCommandOnAfterExecute(object sender, CommandEventArgs e)
        {

            // AfterExecute can be raised on the load task's thread, so the check box is read and
            // set through the Dispatcher.
            Dispatcher.BeginInvoke(
                new Action(
                    () =>
                    {
                        if (!(ShowSystemDatabasesCheckBox.IsChecked ?? false))
                        {
                            // For example, with the box unchecked and a loaded system database
                            // already selected, the box is checked so that the selected item is
                            // shown in the list.
                            if ((sender as LoadDatabasesCommand).DatabaseItems.Databases.Any(x => x.IsSystem && x.IsSelected))
                            {
                                ShowSystemDatabasesCheckBox.IsChecked = true;
                            }
                        }
                    }
                )
            );
        }

        void SaveAndCloseButton_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }


        void SelectAllOnClick(object sender, RoutedEventArgs e)
        {
            DatabaseItemsModel databaseItemsModel = DataContext as DatabaseItemsModel;
            if (databaseItemsModel != null)
            {
                foreach (DatabaseModel databaseModel in databaseItemsModel.Databases)
                {
                    if (databaseModel.IsSystem)
                    {
                        // A system database is selected only when IsChecked is true; false or null
                        // leaves it unchanged.
                        if (ShowSystemDatabasesCheckBox.IsChecked.HasValue && ShowSystemDatabasesCheckBox.IsChecked.Value)
                        {
                            databaseModel.IsSelected = true;
                        }
                    }
                    else
                    {
                        databaseModel.IsSelected = true;
                    }
                }
            }
        }

        void SelectNoneOnClick(object sender, RoutedEventArgs e)
        {
            DatabaseItemsModel databaseItemsModel = DataContext as DatabaseItemsModel;
            if (databaseItemsModel != null)
            {
                foreach (DatabaseModel databaseModel in databaseItemsModel.Databases)
                {
                    // Every database is cleared, including system databases hidden while the check
                    // box is off.
                    databaseModel.IsSelected = false;
                }
            }
        }
    }
}
