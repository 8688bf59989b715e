/*
 * Shows an About dialog that removes its window icon once the native window exists and closes from
 * its Close button.
 */
using System;
using System.Windows;
using Net.Tortevik.SQLBackupAndFTP.Form.Tools;

namespace Net.Tortevik.SQLBackupAndFTP.Form {
    public partial class AboutWindow : Window {
        public AboutWindow() {
            InitializeComponent();
        }

        private void AboutWindow_OnSourceInitialized(object sender, EventArgs e) {
            WindowTools.RemoveIcon(this);
        }

        private void CloseButton_OnClick(object sender, RoutedEventArgs e) {
            Close();
        }
    }
}
