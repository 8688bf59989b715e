using System.Windows;
using System.Windows.Controls;
using Net.Tortevik.PRINORA.Context.Model.Job;

namespace Net.Tortevik.SQLBackupAndFTP.Control.Job.JobSettings.Remoute
{
    /// <summary>
    /// Логика взаимодействия для RemouteSqlBackupOptionControl.xaml
    /// </summary>
    public partial class RemouteSqlBackupOptionControl : UserControl
    {
        public RemouteSqlBackupOptionControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The system credentials button here has no action.
        /// </summary>
        private void SysCredentialsOnClick(object sender, RoutedEventArgs e)
        {
        }
    }
}
