/*
 * Code-behind for the registered-app view, working against the AppConfigurationModel bound as
 * DataContext. Whenever the connection list's edit command has run, it opens the connection edit
 * dialog, and it handles the disconnect and machine-name cancel routed commands. Its AfterExecute
 * subscription follows the DataContext: it detaches from the old model and attaches to the new one
 * on every change, and detaches from the current one on Unload.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Net.Tortevik.DorneDex.Provider.Context;
using DorneDex.App.Config.Forms;
using DorneDex.App.Config.Forms.Connections;
using DorneDex.App.Config.Resources;
using DorneDex.App.Context.Controller;
using DorneDex.App.Context.Model.App;
using DorneDex.App.Context.Model.Connection;
using DorneDex.App.Context.Model.Registration;

namespace DorneDex.App.Config.Controls.Main
{
    public partial class AppRegisteredControl : UserControl
    {
        #region Constructors

        public AppRegisteredControl()
        {
            InitializeComponent();
        }

        #endregion

        #region UI Events

        /// <summary>
        /// Detaching from the old model first keeps the handler on at most one model's edit
        /// command, so a swapped DataContext doesn't keep opening dialogs for the previous model.
        /// </summary>
        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is AppConfigurationModel appConfig)
            {
                DropAppConfiguration(appConfig);
            }

            if (e.NewValue is AppConfigurationModel appSpace)
            {
                SetAppConfiguration(appSpace);
            }
        }

        /// <summary>
        /// Unloading detaches from the current model, so that model's command no longer references
        /// this control through the handler.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (this.DataContext is AppConfigurationModel appSpace)
            {
                DropAppConfiguration(appSpace);
            }
        }

        private void SetAppConfiguration(AppConfigurationModel appConfiguration)
        {
            appConfiguration.ConnectionList.ConnectionItemEditCommand.AfterExecute += ConnectionItemEditCommand_AfterExecute;
        }

        private void DropAppConfiguration(AppConfigurationModel appConfiguration)
        {
            appConfiguration.ConnectionList.ConnectionItemEditCommand.AfterExecute -= ConnectionItemEditCommand_AfterExecute;
        }

        /// <summary>
        /// Builds a ConnectionEditModel over the current connection list and shows it in a modal
        /// window owned by this control's window. An existing ConnectionItemModel parameter is
        /// loaded and the server type combo box is disabled. Any other parameter leaves the edit
        /// model unloaded.
        /// </summary>
        private void ConnectionItemEditCommand_AfterExecute(object sender, Context.Model.Common.CommandAfterExecuteEventArgs e)
        {
            ConnectionEditModel connectionEdit = new ConnectionEditModel(((AppConfigurationModel)this.DataContext).ConnectionList);
            ConnectionEditWindow window = new ConnectionEditWindow();
            window.Owner = Window.GetWindow(this);
            window.DataContext = connectionEdit;
            if (e.Parameter is ConnectionItemModel connectionItem)
            {
                // Throws ArgumentException before loading when the item's Id or its LocalId is
                // null; the discard exists only to evaluate the throw expression.
                _ = connectionItem.Id?.LocalId ?? throw new ArgumentException("The connection LocalId can't be null.", nameof(e.Parameter));
                connectionEdit.LoadCommand.Execute(connectionItem);
                window.ServerTypesCombobox.IsEnabled = false;
            }

            window.ShowDialog();
        }

        private void DisconnectCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enabled only when the DataContext is an AppConfigurationModel whose
            // UnregisterCommand accepts the same parameter.
            e.CanExecute = this.DataContext is AppConfigurationModel appConfig && appConfig.UnregisterCommand.CanExecute(e.Parameter);
        }

        private void DisconnectCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Net.Tortevik.DorneDex.Provider.Business.IProductProvider productProvider = ProductInfo.ProductProvider;
            string ts_header = string.Format(Resource.Ui_DisconnectFromServiceHeader1, productProvider.ProductInfo.ServiceName);
            string ts_text = productProvider.ProductMessages.RegistrationRemovingConfirmation;
            string ts_progressText = string.Format(Resource.Ui_DisconnectingProgressText1, productProvider.ProductInfo.ServiceName);
            // The dialog's CommandAction unregisters AppModel.Instance, and the header and
            // progress texts insert the service name.
            CommandConfirmWindow.ShowDialog(
                new CommandConfirmInfo()
                {
                    Owner = Window.GetWindow(this),
                    CommandAction = async (x, ct) => await AppRegistrationController.UnregisterAppAsync(AppModel.Instance, default(CancellationToken)),
                    CommandParameter = e.Parameter,
                    Title = Application.Current.MainWindow.Title,
                    Header = ts_header,
                    Text = ts_text,
                    ProgressText = ts_progressText,
                    CanCloseInProgress = true,
                });
        }

        private void CancelCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (this.DataContext is Context.Model.Registration.AppConfigurationModel appConfig)
            {
                // Cancel is available only while MachineNameEdit is non-null, that is while a
                // machine-name edit is open.
                e.CanExecute = appConfig.App.Machine.MachineNameEdit is not null;
            }
            else
            {
                e.CanExecute = false;
            }
        }

        private void CancelCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var editModel = ((Context.Model.Registration.AppConfigurationModel)this.DataContext).App.Machine.MachineNameEdit;
            if (editModel is not null)
            {
                // Focus is read before the cancel runs, so the check reflects whether the user was
                // inside the machine-name area when cancelling.
                bool boo_inMachineNameText = this.MachineNameEditStackPanel.IsKeyboardFocusWithin;

                editModel.CancelCommand.Execute(null);

                if (boo_inMachineNameText)
                {
                    // Focusing is deferred to ApplicationIdle priority, so it runs after the
                    // dispatcher has processed work queued by the cancel, such as binding and
                    // layout updates.
                    this.Dispatcher.InvokeAsync(() =>
                    {
                        return this.EditMachineNameButton.Focus();
                    }, System.Windows.Threading.DispatcherPriority.ApplicationIdle);
                }

                // Marked handled only when an edit was cancelled; otherwise the routed command
                // keeps routing.
                e.Handled = true;
            }
        }

        #endregion
    }
}
