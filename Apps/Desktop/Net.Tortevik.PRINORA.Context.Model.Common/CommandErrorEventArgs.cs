using System;

namespace Net.Tortevik.PRINORA.Context.Model.Common
{
	/// <summary>An error a model command stopped on; a listener that dealt with it sets <see cref="IsHandled"/>.</summary>
	public class CommandErrorEventArgs : EventArgs
	{
		public CommandErrorEventArgs(object command, Exception error)
		{
			Command = command;
			Error = error;
		}

		public object Command { get; }

		public Exception Error { get; }

		public bool IsHandled { get; set; }
	}
}
