/*
 * Edits a notification channel's settings in a WPF dialog whose DataContext must be a
 * JobNotificationChannelItemModel, driving that model's Settings commands. On the first activation
 * with such a DataContext, it loads the stored settings, validates them, and pushes every text box
 * binding back to its source so validation messages appear at once. OK validates again and saves
 * only when the model is valid and the save command can execute, then closes with a true
 * DialogResult; otherwise it shows the model's Error text. Test runs the test command and reports
 * its outcome in a message box.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Net.Tortevik.PRINORA.Context.Model.Common;
using Net.Tortevik.PRINORA.Context.Model.NotificationChannel;
using Net.Tortevik.PRINORA.Context.Resources;
using Net.Tortevik.SQLBackupAndFTP.Form.Tools;

namespace Net.Tortevik.SQLBackupAndFTP.Form {
    public partial class NotificationChannelSettingsWindow : Window {
        /// <summary>
        /// Set only once settings have been loaded for a bound model, so later activations (such as
        /// focus returning from a message box) do not load and validate again.
        /// </summary>
        private bool _shown;

        public NotificationChannelSettingsWindow() {
            InitializeComponent();
        }

        private void NotificationChannelSettingsWindow_OnSourceInitialized( object sender, EventArgs e ) {
            WindowTools.RemoveIcon( this );
        }

        protected override void OnActivated( EventArgs e ) {
            base.OnActivated( e );

            // If DataContext is not yet that model, the flag stays false and the next activation
            // tries again.
            if ( !_shown ) {
                var notificationChannelModel = DataContext as JobNotificationChannelItemModel;

                if ( notificationChannelModel != null ) {
                    notificationChannelModel.Settings.LoadNotificationChannelSettingsCommand.Execute( null );
                    notificationChannelModel.Settings.Validate();
                    RefreshValidationBindings();
                    _shown = true;
                }
            }
        }

        // Forces the binding update source (to update error messages).
        private void RefreshValidationBindings() {
            foreach ( TextBox textBox in FindVisualChildren<TextBox>( this ) ) {
                // Text boxes with no Text binding yield null and are skipped; UpdateSource writes
                // the current text back so the binding's validation runs again.
                textBox.GetBindingExpression( TextBox.TextProperty )?.UpdateSource();
            }
        }

        // Finds all descendant controls (children) of type T.
        private static IEnumerable<T> FindVisualChildren<T>( DependencyObject root ) where T : DependencyObject {
            if ( root == null ) {
                yield break;
            }

            int childCount = VisualTreeHelper.GetChildrenCount( root );

            for ( int i = 0; i < childCount; i++ ) {
                DependencyObject child = VisualTreeHelper.GetChild( root, i );

                // Depth-first and pre-order: a matching child is yielded before its own
                // descendants, and the search still continues below a match.
                if ( child is T value ) {
                    yield return value;
                }

                foreach ( T valueChild in FindVisualChildren<T>( child ) ) {
                    yield return valueChild;
                }
            }
        }

        private void OkButton_OnClick( object sender, RoutedEventArgs e ) {
            var notificationChannelModel = DataContext as JobNotificationChannelItemModel;

            if ( notificationChannelModel != null ) {
                notificationChannelModel.Settings.Validate();

                if ( notificationChannelModel.Settings.IsModelValid && notificationChannelModel.Settings.SaveNotificationChannelSettingsCommand.CanExecute( null ) ) {
                    notificationChannelModel.Settings.SaveNotificationChannelSettingsCommand.Execute( null );
                    DialogResult = true;
                } else {
                    MessageBox.Show( this, notificationChannelModel.Settings.Error, Title, MessageBoxButton.OK, MessageBoxImage.Error );
                }
            } else {
                // Reached only when no JobNotificationChannelItemModel is bound; Test in the same
                // situation does nothing.
                throw new InvalidOperationException( "DataContext of type JobNotificationChannelItemModel is expected." );
            }
        }

        private void Test_Click( object sender, RoutedEventArgs e ) {
            var notificationChannelSettingsModel = DataContext as JobNotificationChannelItemModel;

            if ( notificationChannelSettingsModel != null ) {
                var testArgsModel = new TestArgsModel();

                notificationChannelSettingsModel.Settings.TestNotificationChannelSettingsCommand.Execute( testArgsModel );

                // The test command reports its result through the passed TestArgsModel, which is
                // read here after Execute returns.
                if ( testArgsModel.IsSucces.Value ) {
                    MessageBox.Show( this, Resource.Ui_ConnectionSuccessfulMessage, Title, MessageBoxButton.OK, MessageBoxImage.Information );
                } else {
                    MessageBox.Show( this, testArgsModel.ErrorMessage, Title, MessageBoxButton.OK, MessageBoxImage.Error );
                }
            }
        }
    }
}
