using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Net.Tortevik.PRINORA.Context.Events;
using Net.Tortevik.PRINORA.Context.Model.Job.JobInfo.Scripts;

namespace Net.Tortevik.SQLBackupAndFTP.Control.Script
{
	/// <summary>
	/// Lists a job's scripts (DataContext: its <see cref="ScriptsInfoModel"/>); Add puts an empty
	/// script at the end of its list, Edit... is told to the page (<see cref="ClickEditScript"/>),
	/// whose window gives the script's view an edited copy, which then takes the script's place.
	/// </summary>
	public partial class JobCustomScriptsControl : UserControl
	{
		public JobCustomScriptsControl()
		{
			InitializeComponent();
		}

		public event EventHandler<Action2EventArgs<JobScriptViewControl, ScriptInfoModel>> ClickEditScript;

		/// <summary>The edit link of a script's view, as its Click bubbles from the view.</summary>
		private void ScriptList_OnEditClick(object sender, RoutedEventArgs e)
		{
			var element = e.OriginalSource as DependencyObject;
			while (element != null && !(element is JobScriptViewControl))
			{
				element = element is Visual ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element);
			}
			if (element is JobScriptViewControl view && view.DataContext is ScriptInfoModel script)
			{
				ClickEditScript?.Invoke(this, new Action2EventArgs<JobScriptViewControl, ScriptInfoModel>(view, script));
				if (view.DataContext is ScriptInfoModel edited && !ReferenceEquals(edited, script))
				{
					(DataContext as ScriptsInfoModel)?.Replace(edited);
				}
			}
		}

		private void AddBeforeOnClick(object sender, RoutedEventArgs e)
		{
			(DataContext as ScriptsInfoModel)?.Add(ScriptExecType.BeforeExecution, string.Empty);
		}

		private void AddAfterOnClick(object sender, RoutedEventArgs e)
		{
			(DataContext as ScriptsInfoModel)?.Add(ScriptExecType.AfterExecution, string.Empty);
		}
	}
}
