/*
 * Shows the administrator shield icon only when the current Windows user is not in the built-in
 * Administrators role.
 */
using System.Security.Principal;

namespace Net.Tortevik.SQLBackupAndFTP.Control.Tools
{
    public partial class StartServiceControl
    {
        public StartServiceControl()
        {
            InitializeComponent();

            // The role is checked once at construction, so later changes to the user's rights are
            // not reflected.
            AdministratorShield.Visibility = IsAdministrator() ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
        }

        private static bool IsAdministrator()
        {
            var principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }
    }
}
