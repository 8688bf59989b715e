/*
 * Code-behind for the advanced log settings view, handling two always-enabled routed commands:
 * deleting log files and sending the log to the developers. Each handler does nothing unless the
 * DataContext is an AppAdvancedLogSettingsModel. It then opens CommandConfirmWindow with the
 * matching AppAdvancedLogSettingsController call as its action, passing the model and the dialog's
 * cancellation token, plus progress and success texts carrying the product name.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Net.Tortevik.DorneDex.Provider.Context;
using DorneDex.App.Config.Forms;
using DorneDex.App.Config.Resources;
using DorneDex.App.Context.Controller;
using DorneDex.App.Context.Model.App.Settings;

namespace DorneDex.App.Config.Controls.Main.Settings
{
    public partial class AppAdvancedLogSettingsControl : UserControl
    {
        #region Init

        public AppAdvancedLogSettingsControl()
        {
            InitializeComponent();
        }

        #endregion

        #region"Command Binding" Events

        /// <summary>
        /// Always enabled; a missing or wrong DataContext is handled in the Executed handler, which
        /// then does nothing.
        /// </summary>
        private void DeleteLogFilesCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void DeleteLogFilesCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            object? dataContext = this.DataContext;
            AppAdvancedLogSettingsModel? advancedLogSettings = dataContext as AppAdvancedLogSettingsModel;
            if (advancedLogSettings is not null)
            {
                var p = ProductInfo.ProductProvider.ProductInfo;
                // The header is the command's RoutedUICommand text, and null when the command is
                // only a RoutedCommand; RunCommandImmediately, CanCancel and CanCloseInProgress
                // are all set for this run.
                CommandConfirmWindow.ShowDialog(
                    new CommandConfirmInfo()
                    {
                        Owner = Window.GetWindow(this),
                        CommandAction = async (x, ct) =>
                        {
                            // The cancellation token comes from the dialog, so a cancel there
                            // reaches the deletion call.
                            await AppAdvancedLogSettingsController.DeleteLogFilesAsync(advancedLogSettings, ct);
                        },
                        CommandParameter = e.Parameter,
                        Title = Application.Current.MainWindow.Title,
                        Header = (e.Command as RoutedUICommand)?.Text,
                        ProgressText = string.Format(Resource.Ui_DeleteAdvancedLogFilesProgressText1, p.ProductName),
                        SuccessText = string.Format(Resource.Ui_DeleteAdvancedLogFilesSuccessText1, p.ProductName),
                        CanCancel = true,
                        CanCloseInProgress = true,
                        RunCommandImmediately = true,
                    });
            }
        }

        private void SendLogToDevsCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void SendLogToDevsCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            object? dataContext = this.DataContext;
            AppAdvancedLogSettingsModel? advancedLogSettings = dataContext as AppAdvancedLogSettingsModel;
            if (advancedLogSettings is not null)
            {
                var p = ProductInfo.ProductProvider.ProductInfo;
                // Same dialog setup as the delete command, differing only in the controller call
                // and the progress and success texts.
                CommandConfirmWindow.ShowDialog(
                    new CommandConfirmInfo()
                    {
                        Owner = Window.GetWindow(this),
                        CommandAction = async (x, ct) =>
                        {
                            await AppAdvancedLogSettingsController.SendLogToDevsAsync(advancedLogSettings, ct);
                        },
                        CommandParameter = e.Parameter,
                        Title = Application.Current.MainWindow.Title,
                        Header = (e.Command as RoutedUICommand)?.Text,
                        ProgressText = string.Format(Resource.Ui_SendAdvancedLogToDevsProgressText1, p.ProductName),
                        SuccessText = string.Format(Resource.Ui_SendAdvancedLogToDevsSuccessText1, p.ProductName),
                        CanCancel = true,
                        CanCloseInProgress = true,
                        RunCommandImmediately = true,
                    });
            }
        }

        #endregion
    }
}
