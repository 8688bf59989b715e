/*
 * Code-behind for a WPF user control that only loads its XAML.
 */
using System.Windows.Controls;

namespace Net.Tortevik.SQLBackupAndFTP.Control.Job.Restore
{
  public partial class JobRestoreEmptyItemsInfoControl : UserControl
  {
    public JobRestoreEmptyItemsInfoControl()
    {
      InitializeComponent();
    }
  }
}
