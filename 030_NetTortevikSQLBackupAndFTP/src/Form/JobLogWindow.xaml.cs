/*
 * WPF window that shows job log details by making the given model its data context for the XAML
 * bindings.
 */
using System.Windows;

namespace Net.Tortevik.SQLBackupAndFTP.Form
{
    /// <summary>
    /// JobLogWindow.xaml 的交互逻辑
    /// </summary>
    public partial class JobLogWindow : Window
    {
        public JobLogWindow()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Chaining to this() loads the XAML content via InitializeComponent before DataContext is
        /// set.
        /// </summary>
        public JobLogWindow(Net.Tortevik.PRINORA.Context.Model.JobDetailLog.JobLog.JobLogDetailsBaseModel jobLogDetailes) : this()
        {
            DataContext = jobLogDetailes;
        }
    }
}
