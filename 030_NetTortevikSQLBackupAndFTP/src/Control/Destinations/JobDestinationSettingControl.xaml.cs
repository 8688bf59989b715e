/*
 * Hosts destination settings, and its only logic flips the advanced-settings flag on its bound
 * model when the hyperlink is clicked.
 */
using System.Windows;
using System.Windows.Controls;
using Net.Tortevik.PRINORA.Context.Model.Destination;

namespace Net.Tortevik.SQLBackupAndFTP.Control.Destinations
{
    /// <summary>
    /// Interaction logic for JobDestinationSettingControl.xaml
    /// </summary>
    public partial class JobDestinationSettingControl : UserControl
    {
        #region Constructors (1) 

        public JobDestinationSettingControl()
        {
            InitializeComponent();
        }

        #endregion Constructors 

        #region Event Handlers (1) 

        private void AdvancedBackupSettingsHyperlink_OnRequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            // The control must be bound to a BaseJobDestinationSettingsModel or subclass.
            var model = DataContext as BaseJobDestinationSettingsModel;
            // Each click inverts the flag, so true becomes false; the link's target address is
            // ignored.
            model.IsDefaultAdvancedSetting = !model.IsDefaultAdvancedSetting;
        }

        #endregion Event Handlers 
    }
}
