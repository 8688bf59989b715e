/*
 * Code-behind for a small dialog that shows a text message in a TextBox, removes the icon and
 * disables minimize and maximize, and closes from its button.
 */
using System;
using System.Windows;
using Net.Tortevik.SQLBackupAndFTP.Form.Tools;

namespace Net.Tortevik.SQLBackupAndFTP.Form
{
    /// <summary>
    /// Interaction logic for TextMessageWindow.xaml
    /// </summary>
    public partial class TextMessageWindow
    {

        public TextMessageWindow()
        {
            InitializeComponent();
        }

        void TextMessageWindow_OnSourceInitialized(object sender, EventArgs e)
        {
            this.RemoveIcon();
            this.DisableWindowButtons(WindowTools.WindowButton.Maximize, WindowTools.WindowButton.Minimize);
        }

        /// <summary>
        /// Reads and writes the TextBox directly, so the text can be set before or after the window
        /// is shown.
        /// </summary>
        public string Message {
            get { return TextBox.Text; }
            set { TextBox.Text = value; }
        }

        void CloseButton_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

    }
}
