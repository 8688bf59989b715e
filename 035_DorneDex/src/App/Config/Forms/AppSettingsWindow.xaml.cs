/*
 * Hosts the settings model while the window is open as a modal dialog. On first activation it
 * marks the model visible, starts loading and hooks the save events; on close it cancels pending
 * work, stores the selected settings group and unhooks them. The group round-trips through the app
 * state key "App.Settings.Group", so reopening restores the last group. OK and Apply both run the
 * model's SaveCommand, but only OK, through the _isOkPressed flag, closes the window once the save
 * finishes without error.
 */
using System;
using System.Windows;
using System.Windows.Input;
using DorneDex.App.Context.Model.App;
using DorneDex.App.Context.Model.App.Settings;
using DorneDex.App.Context.Model.Common;
using System.Windows.Threading;
using System.Diagnostics.CodeAnalysis;

namespace DorneDex.App.Config.Forms
{
    /// <summary>
    ///     Interaction logic for AppSettingsWindow.xaml
    /// </summary>
    [SuppressMessage("ReSharper", "UnusedMember.Local")]
    public partial class AppSettingsWindow : Window
    {
        /// <summary>
        /// Set on the first activation after opening and cleared on close, so activations caused by
        /// refocusing do not repeat the setup.
        /// </summary>
        private bool _shown;
        /// <summary>
        /// Marks that the current save came from OK rather than Apply; it is read and reset when
        /// the save completes.
        /// </summary>
        private bool _isOkPressed;

        public AppSettingsWindow()
        {
            InitializeComponent();
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            var thisWindow = (AppSettingsWindow) sender;
            if (!thisWindow._shown)
            {
                thisWindow._shown = true;
                if (thisWindow.DataContext is AppSettingsModel appSettings)
                {
                    SetDataContext(appSettings);

                    // Skips a second load while the one started by SetDataContext is still
                    // running.
                    if (!appSettings.LoadCommand.IsRunning)
                    {
                        appSettings.LoadCommand.Execute(null);
                    }
                }
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            ((AppSettingsWindow) sender)._shown = false;

            if (((AppSettingsWindow) sender).DataContext is AppSettingsModel appSettings)
            {
                appSettings.SaveCommand.Cancel();
                appSettings.LoadCommand.Cancel();
                // The chosen group is stored before unhooking so that SetDataContext can restore
                // it when the window next opens.
                AppStates.SetAppState(AppModel.Instance, "App.Settings.Group", appSettings.SelectedAppSettingsType.Value);
                DropDataContext(appSettings);
            }
        }

        /// <summary>
        /// The old model is always unhooked, but a new one is hooked only while the window is
        /// shown; before that, the first activation does the hooking.
        /// </summary>
        private void Window_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is AppSettingsModel oldAppSettings)
            {
                DropDataContext(oldAppSettings);
            }

            if (_shown)
            {
                if (e.NewValue is AppSettingsModel newAppSettings)
                {
                    SetDataContext(newAppSettings);
                }
            }
        }

        private void SetDataContext(AppSettingsModel appSettings)
        {
            appSettings.IsVisible = true;
            // The pages start from the service's settings.
            appSettings.LoadCommand.Execute(null);
            appSettings.SaveCommand.BeforeExecute += SaveCommand_BeforeExecute;
            appSettings.SaveCommand.AfterExecute += SaveCommand_AfterExecute;
            appSettings.SelectedAppSettingsType = AppStates.GetAppState<AppSettingsType>(AppModel.Instance, "App.Settings.Group");
        }

        private void DropDataContext(AppSettingsModel appSettings)
        {
            appSettings.SaveCommand.BeforeExecute -= SaveCommand_BeforeExecute;
            appSettings.SaveCommand.AfterExecute -= SaveCommand_AfterExecute;
            appSettings.IsVisible = false;
        }

        /// <summary>
        /// Expects the save parameter to be the settings model itself. With protection disabled,
        /// the password is set to null before the save runs.
        /// </summary>
        private void SaveCommand_BeforeExecute(object sender, CommandBeforeExecuteEventArgs e)
        {
            var appSettings = (AppSettingsModel)e.Parameter;
            if (!appSettings.AppProtectionSettings.IsEnabled)
            {
                appSettings.AppProtectionSettings.Password = null;
            }
        }

        private void SaveCommand_AfterExecute(object sender, CommandAfterExecuteEventArgs e)
        {
            // Only the error check is passed to the dispatcher, which applies the result on the
            // window's thread.
            var isSuccess = e.Error == null;
            #pragma warning disable 4014
            Dispatcher.InvokeAsync(
                () =>
                {
                    if (isSuccess && _isOkPressed)
                    {
                        // Setting DialogResult throws when the window was not opened with
                        // ShowDialog or has already closed; the exception is swallowed.
                        try
                        {
                            DialogResult = true;
                        }
                        catch
                        {
                            // ignored
                        }
                    }

                    // Reset after every completion, success or not, so a later Apply does not
                    // close the window.
                    _isOkPressed = false;
                },
                DispatcherPriority.Normal);
            #pragma warning restore 4014
        }

        private void OkCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = DataContext is AppSettingsModel appSettings && appSettings.SaveCommand.CanExecute(e.Parameter);
        }

        private void OkCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            _isOkPressed = true;
            ((AppSettingsModel) DataContext).SaveCommand.Execute(e.Parameter);
        }

        /// <summary>
        /// Cancel is disabled while a save runs, so the dialog cannot be dismissed mid-save through
        /// this command.
        /// </summary>
        private void CancelCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = DataContext is AppSettingsModel appSettings && !(appSettings.SaveCommand.IsRunning);
        }

        private void CancelCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void ApplyCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = DataContext is AppSettingsModel appSettings && appSettings.SaveCommand.CanExecute(e.Parameter);
        }

        /// <summary>
        /// Saves like OK but leaves _isOkPressed false, so the window stays open after the save.
        /// </summary>
        private void ApplyCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ((AppSettingsModel) DataContext).SaveCommand.Execute(e.Parameter);
        }

    }
}
