/*
 * Code-behind for the SQL script editor: it hides the Unknown value from the backup type list,
 * relays the script box's focus changes through its own events, and implements SetScriptEditFocus
 * from IJobScriptEditControl to move keyboard focus into the script text box.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Net.Tortevik.PRINORA.Context.Model.Common;
using Tortevik.SqlServerMeta;

namespace Net.Tortevik.SQLBackupAndFTP.Control.Script
{
    public partial class SqlJobScriptControl : IJobScriptEditControl
    {
        public SqlJobScriptControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Keeps the Unknown value (029's enum has no NotSupported) out of the backup type choices;
        /// items are expected to be EnumModel&lt;BackupType&gt;.
        /// </summary>
        private void BackupTypeCollection_OnFilter(object sender, FilterEventArgs e)
        {
            EnumModel<BackupType> model = e.Item as EnumModel<BackupType>;
            e.Accepted = model.Value != BackupType.Unknown;
        }

        /// <summary>
        /// Raised with the handler's original sender and args unchanged, so subscribers do not
        /// receive this control as sender.
        /// </summary>
        public event EventHandler<RoutedEventArgs> ScriptEditBoxGotFocus;
        private void ScriptEditBox_OnGotFocus(object sender, RoutedEventArgs e)
        {
            ScriptEditBoxGotFocus?.Invoke(sender, e);
        }

        /// <summary>
        /// Mirrors ScriptEditBoxGotFocus for focus loss, passing sender and args straight through.
        /// </summary>
        public event EventHandler<RoutedEventArgs> ScriptEditBoxLostFocus;
        private void ScriptEditBox_OnLostFocus(object sender, RoutedEventArgs e)
        {
            ScriptEditBoxLostFocus?.Invoke(sender, e);
        }

        public void SetScriptEditFocus()
        {
            // Lets callers holding only the IJobScriptEditControl interface put the caret into the
            // script box.
            ScriptTextBox.Focus();
        }
    }
}
