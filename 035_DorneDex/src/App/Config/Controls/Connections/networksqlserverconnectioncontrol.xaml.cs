/*
 * Moves the caret of the user name box to the end of its text each time the model's
 * set-my-Windows-account command finishes, following whichever model is the box's DataContext.
 */
using System.Windows;
using System.Windows.Controls;
using DorneDex.App.Context.Model.Common;
using DorneDex.App.Context.Model.Connection;

namespace DorneDex.App.Config.Controls.Connections
{
    // ReSharper disable once RedundantExtendsListEntry
    public partial class NetworkSqlServerConnectionControl : UserControl
    {
        public NetworkSqlServerConnectionControl()
            : base()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Moving the AfterExecute subscription along with the DataContext means only the current
        /// model moves the caret, and a replaced model keeps no handler on this control.
        /// </summary>
        private void UserNameTextBox_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // unsubscribe from old model
            var oldModel = e.OldValue as NetworkSqlServerConnectionModel;
            if (oldModel != null)
            {
                oldModel.SetMyWindowsAccountCommand.AfterExecute -= this.SetMyWindowsAccountCommand_AfterExecute;
            }

            var newModel = e.NewValue as NetworkSqlServerConnectionModel;
            if (newModel != null)
            {
                newModel.SetMyWindowsAccountCommand.AfterExecute += this.SetMyWindowsAccountCommand_AfterExecute;
            }
        }

        private void SetMyWindowsAccountCommand_AfterExecute(object sender, CommandAfterExecuteEventArgs e)
        {
            // For the text "abc" this selects from index 3 with length 0, which leaves a bare
            // caret after the last character.
            this.UserNameTextBox.Select(this.UserNameTextBox.Text.Length, 0);
        }
    }
}
