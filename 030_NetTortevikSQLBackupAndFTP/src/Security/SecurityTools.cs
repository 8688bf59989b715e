/*
 * Builds a single-selection WinForms open-file dialog for loading a key, titled with the invoking
 * command's text (null if it is not a RoutedUICommand), filtering all files and preselecting the
 * given file.
 */
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Markup;
using Net.Tortevik.PRINORA.Context.Resources;

namespace Net.Tortevik.SQLBackupAndFTP.Security {
    internal static class SecurityTools {
        internal static OpenFileDialog CreateLoadKeyDialog (ExecutedRoutedEventArgs e,
                                                            string selectedFile) {
            return new OpenFileDialog {
                Title = (e.Command as RoutedUICommand)?.Text,
                Multiselect = false,
                Filter = Resource.Ui_AllFilesFilter + "|*.*",
                FileName = selectedFile,
            };
        }
    }
}
