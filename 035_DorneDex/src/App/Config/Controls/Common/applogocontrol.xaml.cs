/*
 * Has no behavior of its own: the constructor only loads the visual tree that the XAML defines.
 */
using System.Windows.Controls;

namespace DorneDex.App.Config.Controls.Common
{
    // ReSharper disable once RedundantExtendsListEntry
    public partial class AppLogoControl : UserControl
    {
        public AppLogoControl()
            : base()
        {
            this.InitializeComponent();
        }
    }
}
