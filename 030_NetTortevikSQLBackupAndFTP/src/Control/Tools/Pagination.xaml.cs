/*
 * Code-behind for the pagination control; it only loads the XAML.
 */
using System.Windows;

namespace Net.Tortevik.SQLBackupAndFTP.Control.Tools
{
    public partial class Pagination
    {
        public Pagination()
        {
            InitializeComponent();
        }
    }
}
