/*
 * Handles the commands and the checkbox click of a network PostgreSQL connection editor, working
 * on the NetworkPostgreSqlServerConnectionModel that comes as the command parameter or sits in the
 * DataContext. The bin folder path is replaced only when the folder selection succeeds. SSH
 * settings are edited on a copy in a modal dialog and copied back to the model only when the
 * dialog returns true. Turning SSH on while its settings are invalid opens the configuration
 * dialog at once.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DorneDex.App.Config.Controls.Connections.Extensions;
using DorneDex.App.Config.Forms.Connections;
using DorneDex.App.Context.Model.Connection;
using DorneDex.App.Context.Model.Connection.SSH;
using DorneDex.App.Context.Model.Connection.SSH.Ext;

namespace DorneDex.App.Config.Controls.Connections
{
    // ReSharper disable once RedundantExtendsListEntry
    public partial class NetworkPostgreSqlServerConnectionControl : UserControl
    {
        public NetworkPostgreSqlServerConnectionControl()
            : base()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Restricting execution to a PostgreSQL model protects the as-cast in the Executed
        /// handler, which has no null check.
        /// </summary>
        private void SelectPostgreSqlBinFolderCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = e.Parameter is NetworkPostgreSqlServerConnectionModel;
        }

        private void SelectPostgreSqlBinFolderCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var connection = e.Parameter as NetworkPostgreSqlServerConnectionModel;

            var binFolderPath = connection.PathToBinFolder;
            // The existing path is the starting value, and the model changes only when the
            // selection returns true, so cancelling keeps the old path.
            if (this.SelectDbmsBinFolder(connection.ServerType, ref binFolderPath))
            {
                connection.PathToBinFolder = binFolderPath;
            }
        }

        private void ConfigureSSHTunnelCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = e.Parameter is NetworkPostgreSqlServerConnectionModel;
        }

        private void ConfigureSSHTunnelCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var connectionModel = e.Parameter as NetworkPostgreSqlServerConnectionModel;
            // The dialog binds to this separate copy, so nothing reaches the connection model
            // unless the user confirms.
            var sshSettingsModel = new SSHTunnelSettingsModel(connectionModel);

            var editWindow = new SSHTunnelEditWindow
            {
                Owner = Window.GetWindow(this),
                DataContext = sshSettingsModel
            };

            // A null result from ShowDialog is treated as false, the same as Cancel.
            if (editWindow.ShowDialog().GetValueOrDefault())
            {
                sshSettingsModel.CopyTo(connectionModel);
            }
            else
            {
                // set back default if becomes invalid
                if (!connectionModel.IsSSHValid)
                {
                    connectionModel.UseSSH = false;
                }
            }
        }

        private void UseSSHTunnelCheckBox_Click(object sender, RoutedEventArgs e)
        {
            var checkBox = (FrameworkElement)sender;
            var connectionModel = checkBox.DataContext as NetworkPostgreSqlServerConnectionModel;
            if (connectionModel == null)
            {
                throw new InvalidOperationException(
                    "Unexpected DataContext type. Expected an instance of: \"ISSHTunnelSettings\"." +
                    string.Format(" Current DataContext type: \"{0}\".", checkBox.DataContext?.GetType()));
            }

            // Unticking never opens the dialog. Ticking with valid settings keeps them, and only
            // the invalid case routes the configure command from the checkbox.
            if (connectionModel.UseSSH && !connectionModel.IsSSHValid)
            {
                var configureCommand = this.Resources["ConfigureSSHTunnelCommand"] as RoutedCommand;
                if (configureCommand == null)
                {
                    throw new InvalidOperationException("Routed UI command with \"ConfigureSSHTunnelCommand\" resource key not found.");
                }

                configureCommand.Execute(connectionModel, checkBox);
            }
        }
    }
}
