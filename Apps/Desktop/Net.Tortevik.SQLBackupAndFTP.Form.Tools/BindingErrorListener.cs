using System;
using System.Diagnostics;

namespace Net.Tortevik.SQLBackupAndFTP.Form.Tools
{
	/// <summary>Hands WPF's data binding errors to a logger.</summary>
	public class BindingErrorListener : TraceListener
	{
		private readonly Action<string> _log;

		private BindingErrorListener(Action<string> log)
		{
			_log = log;
		}

		public static void Listen(Action<string> log)
		{
			// Reloads the trace settings before the listener and level are attached.
			PresentationTraceSources.Refresh();
			PresentationTraceSources.DataBindingSource.Listeners.Add(new BindingErrorListener(log));
			// Only errors reach the log; warnings and information are filtered out.
			PresentationTraceSources.DataBindingSource.Switch.Level = SourceLevels.Error;
		}

		/// <summary>
		/// Partial writes are dropped; only whole lines reach the log.
		/// </summary>
		public override void Write(string message)
		{
		}

		public override void WriteLine(string message)
		{
			_log(message);
		}
	}
}
