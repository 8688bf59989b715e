using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Net.Tortevik.SQLBackupAndFTP.Control.Job
{
	public partial class JobExecLogItemsControl : UserControl
	{
		public JobExecLogItemsControl()
		{
			InitializeComponent();
		}

		/// <summary>The open log windows of the runs, shared by the app.</summary>
		public static JobLogWindows JobLog { get; } = new JobLogWindows();

		/// <summary>One log window a run: opening a run's log again brings its window to the front.</summary>
		public class JobLogWindows
		{
			private readonly Dictionary<long, Window> _windows = new Dictionary<long, Window>();

			public void OpenWindow(long backupId, Func<Window> create)
			{
				if (_windows.TryGetValue(backupId, out var open))
				{
					open.Activate();
					return;
				}
				var window = create();
				_windows[backupId] = window;
				window.Closed += (s, e) => _windows.Remove(backupId);
				window.Show();
			}
		}
	}
}
