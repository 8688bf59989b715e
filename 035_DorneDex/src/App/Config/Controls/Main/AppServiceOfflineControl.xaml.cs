/*
 * Code-behind for the service-offline view; it only loads its XAML content.
 */
using System.Windows;
using System.Windows.Controls;

namespace DorneDex.App.Config.Controls.Main
{
    public partial class AppServiceOfflineControl : UserControl
    {
        public AppServiceOfflineControl()
        {
            InitializeComponent();
        }
    }
}
