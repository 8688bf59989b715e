using System;

namespace DorneDex.App.Context.Model.Common
{
	/// <summary>
	/// Raised after a command's body ran. A handler that deals with the error clears Error; an
	/// error left there goes on to RelayCommandManager.CommandError.
	/// </summary>
	public class CommandAfterExecuteEventArgs : EventArgs
	{
		public CommandAfterExecuteEventArgs(object parameter, Exception error, bool isCancelled)
		{
			Parameter = parameter;
			Error = error;
			IsCancelled = isCancelled;
		}

		public object Parameter { get; }

		public Exception Error { get; set; }

		public bool IsCancelled { get; }
	}
}
