/*
 * Code-behind for the general settings view; its constructor only loads the XAML content.
 */
using System.Windows;
using System.Windows.Controls;

namespace DorneDex.App.Config.Controls.Main.Settings
{
    public partial class AppGeneralSettingsControl : UserControl
    {
        #region Init

        public AppGeneralSettingsControl()
        {
            InitializeComponent();
        }

        #endregion
    }
}
