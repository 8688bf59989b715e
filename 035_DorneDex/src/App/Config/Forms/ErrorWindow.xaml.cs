/*
 * Shows an exception to the user in a modal window built around an ErrorModel, and lets the user
 * copy the shown message to the clipboard. When no owner is passed, ShowError falls back to the
 * application's main window for both owner and title. It logs its start, the model and its return
 * at debug level.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using DorneDex.App.Context.Model.Common;
using NLog;
using System.Diagnostics.CodeAnalysis;

namespace DorneDex.App.Config.Forms
{
    /// <summary>
    ///     Interaction logic for ErrorWindow.xaml
    /// </summary>
    [SuppressMessage("ReSharper", "UnusedMember.Local")]
    public partial class ErrorWindow : Window
    {
        public ErrorWindow()
        {
            InitializeComponent();
        }

        public static void ShowError(Exception error, Window owner = null)
        {
            // The logger is fetched once into a local because the Log property looks it up on each
            // access.
            var log = Log;
            log.Debug(error, "{0}. Begin.", nameof(ShowError));
            var mainWindow = Application.Current.MainWindow;
            var errorModel = new ErrorModel(error);
            log.Debug("{0}. ErrorModel: \"{1}\"", nameof(ShowError), errorModel);
            var errorWindow = new ErrorWindow
            {
                Owner = owner ?? mainWindow,
                Title = owner?.Title ?? mainWindow.Title,
                DataContext = errorModel
            };
            errorWindow.ShowDialog();
            log.Debug("{0}. Return.", nameof(ShowError));
        }

        private void MessageContentControl_CopyCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Source is ContentControl messageContentControl
                && messageContentControl.Content is TextBlock messageTextBlock)
            {
                var textRange = new TextRange(messageTextBlock.ContentStart, messageTextBlock.ContentEnd);
                Clipboard.SetText(textRange.Text);
            }
            else
            {
                // Any source other than a TextBlock inside a ContentControl empties the clipboard
                // instead of leaving old text there.
                Clipboard.Clear();
            }
        }

        private static Logger Log => LogManager.GetCurrentClassLogger();

    }
}
