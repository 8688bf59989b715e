/*
 * Lets a WPF control ask the user for a DBMS bin folder through a WinForms folder dialog owned by
 * the control's window. The caller's path is overwritten only when the user confirms, and the
 * returned bool reports whether that happened.
 */
using DorneDex.App.Config.Forms.Ext;
using DorneDex.App.Config.Resources;
using DorneDex.App.Context.Model.Common;
using DorneDex.App.Context.Model.Connection.Ext;
using System.Windows;
using System.Windows.Forms;

namespace DorneDex.App.Config.Controls.Connections.Extensions
{
    public static class DbmsServerControlExtensions
    {
        public static bool SelectDbmsBinFolder(this DependencyObject currentControl, EnumModel<Tortevik.SqlServerMeta.ServerType> serverType, ref string path)
        {
            string description = string.Format(Resource.Ui_PathToDBMSBinFolderTitle1, serverType.DisplayShortText);
            // A null, empty or whitespace path makes the dialog open at the server type's default
            // bin path instead.
            var dialog = new FolderBrowserDialog
            {
                Description = description,
                ShowNewFolderButton = false,
                SelectedPath = string.IsNullOrWhiteSpace(path) ? serverType.Value.GetDbmsBinPath() : path
            };
            var window = Window.GetWindow(currentControl);

            // The wrapper hands the WPF window to WinForms as the dialog's owner.
            var res = dialog.ShowDialog(new Win32WindowWrapper(window)) == DialogResult.OK;
            // On cancel, path keeps its previous value.
            if (res) {
                path = dialog.SelectedPath;
            }
            return res;
        }
    }
}
