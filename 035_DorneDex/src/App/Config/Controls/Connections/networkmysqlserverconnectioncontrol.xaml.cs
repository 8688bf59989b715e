/*
 * Handles the commands and the checkbox click of a network MySQL connection editor, acting on the
 * NetworkMySqlServerConnectionModel that arrives as the command parameter or sits in the
 * DataContext. Choosing a bin folder changes the model's path only when the picker reports
 * success. SSH configuration copies the model into a separate settings model, edits that copy in a
 * modal dialog, and copies it back only on OK. Ticking SSH while the stored settings are invalid
 * opens that dialog.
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
    public partial class NetworkMySqlServerConnectionControl : UserControl
    {
        public NetworkMySqlServerConnectionControl()
            : base()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Enables the command only for a MySQL connection model, and the unchecked as-cast in the
        /// Executed handler depends on that.
        /// </summary>
        private void SelectMySqlBinFolderCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = e.Parameter is NetworkMySqlServerConnectionModel model;
        }

        private void SelectMySqlBinFolderCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var connection = e.Parameter as NetworkMySqlServerConnectionModel;

            var binFolderPath = connection.PathToBinFolder;
            // The current path goes in by reference as the starting value and is written back only
            // when the call returns true, so a cancelled pick leaves the model unchanged.
            if (this.SelectDbmsBinFolder(connection.ServerType, ref binFolderPath))
            {
                connection.PathToBinFolder = binFolderPath;
            }
        }

        private void ConfigureSSHTunnelCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = e.Parameter is NetworkMySqlServerConnectionModel model;
        }

        private void ConfigureSSHTunnelCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var connectionModel = e.Parameter as NetworkMySqlServerConnectionModel;
            // Edits go to this copy, so cancelling the dialog discards them.
            var sshSettingsModel = new SSHTunnelSettingsModel(connectionModel);
            
            var editWindow = new SSHTunnelEditWindow
            {
                Owner = Window.GetWindow(this),
                DataContext = sshSettingsModel
            };

            // A null dialog result counts as a cancel.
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
            var connectionModel = checkBox.DataContext as NetworkMySqlServerConnectionModel;
            if (connectionModel == null)
            {
                throw new InvalidOperationException(
                    "Unexpected DataContext type. Expected an instance of: \"ISSHTunnelSettings\"." +
                    string.Format(" Current DataContext type: \"{0}\".", checkBox.DataContext?.GetType()));
            }

            // The dialog opens only when SSH is on but invalid, and the routed command starts from
            // the checkbox. If that dialog is cancelled with the settings still invalid, UseSSH is
            // switched off again.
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
