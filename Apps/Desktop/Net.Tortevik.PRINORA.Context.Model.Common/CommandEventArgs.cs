using System;

namespace Net.Tortevik.PRINORA.Context.Model.Common
{
	/// <summary>One run of a model command: its parameter, and the error that stopped it, if any.</summary>
	public class CommandEventArgs : EventArgs
	{
		public CommandEventArgs(object parameter, Exception error = null)
		{
			Parameter = parameter;
			Error = error;
		}

		public object Parameter { get; set; }

		public Exception Error { get; }

		/// <summary>The work did not run to its end: a BeforeExecute listener cancelled it, or it failed.</summary>
		public bool IsCancelled { get; set; }
	}
}
