using System;

namespace Net.Tortevik.DorneDex.Tools
{
	/// <summary>
	/// Carries the error of a background task to the handlers of <see cref="TaskTools.TaskError"/>.
	/// </summary>
	public class ExceptionEventArgs : EventArgs
	{
		public ExceptionEventArgs(Exception error)
		{
			Error = error;
		}

		public Exception Error { get; }
	}
}
