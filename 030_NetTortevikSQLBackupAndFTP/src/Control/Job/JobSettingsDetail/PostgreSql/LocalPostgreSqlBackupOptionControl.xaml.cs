/*
 * Code-behind for a user control whose credentials button passes the control to its bound backup
 * job settings model to set up job authorization.
 */
using System.Windows;
using System.Windows.Controls;
using Net.Tortevik.PRINORA.Context.Model.Job;
using Net.Tortevik.SQLBackupAndFTP.Control.Job.JobSettingsDetail.Ext;


namespace Net.Tortevik.SQLBackupAndFTP.Control.Job.JobSettingsDetail.PostgreSql
{
    /// <summary>
    /// Local PostgreSQL backup option control.
    /// </summary>
    public partial class LocalPostgreSqlBackupOptionControl : UserControl
    {
        public LocalPostgreSqlBackupOptionControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Requires the DataContext to be a BackupJobSettingsModel, since the as-cast yields null
        /// for any other type.
        /// </summary>
        private void SysCredentialsButton_OnClick(object sender, RoutedEventArgs e)
        {
            (this.DataContext as BackupJobSettingsModel).SetupJobAuthorization(this);
        }
    }
}
