/*
 * Shows a read-only-style message dialog whose text lives in a rich text document, with an
 * optional icon kind held in a dependency property. Once the native window exists, its icon is
 * removed and its maximize and minimize buttons are disabled.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using Net.Tortevik.SQLBackupAndFTP.Form.Tools;

namespace Net.Tortevik.SQLBackupAndFTP.Form.SimpleForm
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

        /// <summary>
        /// SourceInitialized is the first point where the native window handle exists, which the
        /// window-style changes need.
        /// </summary>
        private void TextMessageWindow_OnSourceInitialized(object sender, EventArgs e)
        {
            WindowTools.RemoveIcon(this);
            WindowTools.DisableWindowButtons(this,
                WindowTools.WindowButton.Maximize,
                WindowTools.WindowButton.Minimize);
        }

        public string Message
        {
            get
            {
                return MessageTextRange.Text;
            }
            set
            {
                // Assigning replaces the whole document content with the new plain text.
                MessageTextRange.Text = value;
            }
        }

        /// <summary>
        /// A new range spanning the entire document on each access. Message therefore reads or
        /// writes all the text as one plain string.
        /// </summary>
        private TextRange MessageTextRange
        {
            get
            {
                return new TextRange(TextBox.Document.ContentStart, TextBox.Document.ContentEnd);
            }
        }

        private void CloseButton_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Registered as a dependency property so the XAML can bind to it. It defaults to
        /// IconType.None.
        /// </summary>
        public static readonly DependencyProperty MessageIconProperty =
            DependencyProperty.Register("MessageIcon", typeof(IconType), typeof(TextMessageWindow), new PropertyMetadata(IconType.None));

        public IconType MessageIcon
        {
            get
            {
                var value = this.GetValue(MessageIconProperty);
                // A null value falls back to IconType.None, so the getter always returns a valid
                // enum value.
                return value != null ? (IconType)value : IconType.None;
            }
            set
            {
                this.SetValue(MessageIconProperty, value);
            }
        }
    }
}
