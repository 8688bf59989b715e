using System.Windows.Controls;

namespace Net.Tortevik.SQLBackupAndFTP.Control.Common
{
	public partial class LoadingProgressControl : UserControl
	{
		/// <summary>
		/// Builds the control from its XAML; nothing else happens here.
		/// </summary>
		public LoadingProgressControl()
		{
			InitializeComponent();
		}
	}
}
