/*
 * Code-behind for the unregistered-app view; its constructor only loads the XAML content.
 */
using System.Windows;
using System.Windows.Controls;

namespace DorneDex.App.Config.Controls.Main
{
    public partial class AppUnregisteredControl : UserControl
    {
        #region Init

        public AppUnregisteredControl()
        {
            InitializeComponent();
        }

        #endregion
    }
}
