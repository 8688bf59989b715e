/*
 * Contains no code-behind logic: the constructor only loads the content that the user control's
 * XAML defines.
 */
using System.Windows.Controls;

namespace DorneDex.App.Config.Controls.Connections
{
    // ReSharper disable once RedundantExtendsListEntry
    public partial class UndefinedConnectionControl : UserControl
    {
        public UndefinedConnectionControl()
            : base()
        {
            this.InitializeComponent();
        }
    }
}
