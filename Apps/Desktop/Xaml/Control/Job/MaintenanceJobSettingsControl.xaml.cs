using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Net.Tortevik.PRINORA.Context.Events;
using Net.Tortevik.PRINORA.Context.Model.Job;
using Net.Tortevik.PRINORA.Context.Model.Job.Schedule;
using Net.Tortevik.PRINORA.Context.Model.JobCredentials;
using Net.Tortevik.PRINORA.Context.Watcher;
using Net.Tortevik.PRINORA.Context.Model.Job.JobInfo.Scripts;
using Net.Tortevik.SQLBackupAndFTP.Control.Script;
using Net.Tortevik.SQLBackupAndFTP.Form;

namespace Net.Tortevik.SQLBackupAndFTP.Control.Job
{
	public partial class MaintenanceJobSettingsControl : UserControl
	{
		// As on the backup page: a new name and the schedule's box are saved as they change.
		private readonly ModelWatcher _jobMetaInfoWatcher = new ModelWatcher(false, "JobName");
		private readonly ModelWatcher _scheduleInfoWatcher = new ModelWatcher(false, "IsEnabled");

		public MaintenanceJobSettingsControl()
		{
			InitializeComponent();
			_jobMetaInfoWatcher.PropertyChanged += (s, e) => (DataContext as MaintenanceJobSettingsModel)?.SaveJobMetaInfoCommand.Execute();
			_scheduleInfoWatcher.PropertyChanged += (s, e) => (DataContext as MaintenanceJobSettingsModel)?.ScheduleInfo.SaveScheduleCommand.Execute();
		}

		private void MaintenanceJobSettingsControl_OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			var model = e.NewValue as MaintenanceJobSettingsModel;
			_jobMetaInfoWatcher.Model = model;
			_scheduleInfoWatcher.Model = model?.ScheduleInfo;
		}

		private void SqlJobScheduleControl_OnAfterScheduleWindowClosed(object sender, Action2EventArgs<bool?, ScheduleInfoModel> e)
		{
			if (e.Argument1 == true)
			{
				_scheduleInfoWatcher.Model = e.Argument2;
			}
		}

		/// <summary>The connection chosen in the connection window is linked to the job, as on the backup page.</summary>
		private void JobServerConnectionControl_OnServerConnectionSelected(object sender, Action3EventArgs<bool?, IWithJobCredentials, CredentialsItemModel> e)
		{
			if (e.Argument1 == true && e.Argument3 is { Id: { } })
			{
				e.Argument2.JobCredentials?.SaveJobCredentialsCommand.Execute(e.Argument3);
			}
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
