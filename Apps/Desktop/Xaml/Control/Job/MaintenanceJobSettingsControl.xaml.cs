using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Net.Tortevik.PRINORA.Context.Model.Job;
using Net.Tortevik.PRINORA.Context.Model.Job.JobInfo.Scripts;
using Net.Tortevik.SQLBackupAndFTP.Control.Script;
using Net.Tortevik.SQLBackupAndFTP.Form;

namespace Net.Tortevik.SQLBackupAndFTP.Control.Job
{
	public partial class MaintenanceJobSettingsControl : UserControl
	{
		public MaintenanceJobSettingsControl()
		{
			InitializeComponent();
		}

		/// <summary>A script's edit link, as its Click bubbles from its view: as on the backup page, the window edits a copy, which takes the script's place on OK.</summary>
		private void ScriptList_OnEditClick(object sender, RoutedEventArgs e)
		{
			var element = e.OriginalSource as DependencyObject;
			while (element != null && !(element is MaintenanceJobScriptViewControl))
			{
				element = element is Visual ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element);
			}
			if (element is MaintenanceJobScriptViewControl view && view.DataContext is ScriptInfoModel script)
			{
				var clone = (ScriptInfoModel)script.Clone();
				var window = new JobScriptWindow { Owner = Window.GetWindow(this), DataContext = clone };
				if (window.ShowDialog() == true)
				{
					script.ScriptsInfo.Replace(clone);
				}
			}
		}

		private void AddScript_OnClick(object sender, RoutedEventArgs e)
		{
			(DataContext as MaintenanceJobSettingsModel)?.JobInfo.ScriptsInfo.Add(ScriptExecType.BeforeExecution, string.Empty);
		}
	}
}
