/*
 * Contains no logic beyond the constructor, which loads the control's XAML-defined content, so any
 * behavior lives in that markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace DorneDex.App.Config.Controls.Connections
{
    // ReSharper disable once RedundantExtendsListEntry
    public partial class PhpMyAdminMySqlServerConnectionControl : UserControl
    {
        public PhpMyAdminMySqlServerConnectionControl()
            : base()
        {
            this.InitializeComponent();
        }
    }
}
