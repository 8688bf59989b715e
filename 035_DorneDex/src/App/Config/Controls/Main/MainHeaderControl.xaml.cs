/*
 * Code-behind for the main header, handling the app-settings and app-update routed commands
 * against the AppModel bound as DataContext. Settings editing is disabled while the registration
 * status is one of NonSwitchableStatuses. The settings window edits an AppSettingsModel held in
 * AppModel.AppSettings, which is cleared again once it is no longer visible or being edited.
 * Update runs through a confirmation dialog and closes the main window when the dialog reports
 * completion. A visibility handler on the update button makes WPF requery command states.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Net.Tortevik.DorneDex.Provider.Context;
using DorneDex.App.Config.Forms;
using DorneDex.App.Config.Resources;
using DorneDex.App.Context.Controller;
using DorneDex.App.Context.Model.App;
using DorneDex.App.Context.Model.App.Settings;
using DorneDex.App.Context.Model.Common;
using DorneDex.App.Context.Model.Registration;

namespace DorneDex.App.Config.Controls.Main
{
    public partial class MainHeaderControl : UserControl
    {
        #region Init

        public MainHeaderControl()
        {
            InitializeComponent();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Statuses in which app settings can't be opened; the iterator runs again on every
        /// Contains check and yields these four values.
        /// </summary>
        internal static IEnumerable<RegistrationStatus> NonSwitchableStatuses
        {
            get
            {
                yield return RegistrationStatus.StandBy;
                yield return RegistrationStatus.Suspended;
                yield return RegistrationStatus.Inactive;
                yield return RegistrationStatus.Removed;
            }
        }

        #endregion

        #region "Command Binding" Events

        private void AppSettingsEditCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.DataContext is AppModel app && !NonSwitchableStatuses.Contains(app.Machine.RegistrationStatus.Value);
        }

        private void AppSettingsEditCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // A parameter that already is an AppSettingsModel is reused as is. Otherwise a new one
            // is stored on the app, and after each save it is removed from the app when IsVisible
            // is false.
            AppSettingsModel? appSettings = e.Parameter as AppSettingsModel;
            if (appSettings is null)
            {
                AppModel app = (AppModel)this.DataContext;
                app.AppSettings = appSettings = new AppSettingsModel();
                appSettings.SaveCommand.AfterExecute += (s1, e1) =>
                {
                    if (appSettings!.IsVisible is false)
                    {
                        app.AppSettings = null;
                    }
                };
            }

            AppSettingsWindow wnd = new AppSettingsWindow();
            wnd.Owner = Window.GetWindow(this);
            wnd.DataContext = appSettings;
            // On close, the app's settings are cleared unless IsEditing is still true, so an
            // unfinished edit stays in AppModel.AppSettings after the window closes.
            wnd.Closed += (s1, e1) =>
            {
                if (appSettings!.IsEditing is false)
                {
                    ((AppModel)this.DataContext).AppSettings = null;
                }
            };
            wnd.ShowDialog();
        }

        private void AppUpdateCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.DataContext is AppModel app && app.IsUpdateAvailable;
        }

        private void AppUpdateCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            AppModel app = (AppModel)this.DataContext;
            var p = ProductInfo.ProductProvider;
            string ts_header = String.Format(Resource.Ui_AppUpdateHeader1, p.ProductInfo.ProductName);
            string ts_text = String.Format(Resource.Ui_AppUpdateRequestHeader1, p.ProductInfo.ProductName);
            string ts_progressText = Resource.Ui_AppUpdateRequestProgessText;
            var commandResult = CommandConfirmWindow.ShowDialog(
                new CommandConfirmInfo()
                {
                    Owner = Window.GetWindow(this),
                    CommandAction = async (x, ct) =>
                    {
                        // The dialog's cancellation token is passed through to the update process.
                        await AppUpdateController.StartUpdateProcessAsync(app.UpdateToken, ct);
                    },
                    CommandParameter = e.Parameter,
                    Title = Application.Current.MainWindow.Title,
                    Header = ts_header,
                    Text = ts_text,
                    ProgressText = ts_progressText,
                });
            // CloseStatus is set before Close, so it is already in place while the main window
            // closes.
            if (commandResult == CommandStatus.UpdateCompleted)
            {
                app.CloseStatus = AppCloseStatus.UpdateCompleted;
                Application.Current.MainWindow.Close();
            }
        }

        #endregion

        #region UI Events

        private void AppUpdateButton_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Becoming visible doesn't by itself re-evaluate CanExecute.
            // InvalidateRequerySuggested asks WPF to requery, so AppUpdateCommand_CanExecute runs
            // again and the button can enable without waiting for other input.
            if ((sender as Button)!.Visibility == Visibility.Visible)
            {
                CommandManager.InvalidateRequerySuggested();
            }
        }

        #endregion
    }
}
