using System;

namespace Net.Tortevik.PRINORA.Context.Model.Common
{
	/// <summary>An error a model command stopped on; a listener that dealt with it sets <see cref="IsHandled"/>.</summary>
	public class CommandErrorEventArgs : EventArgs
	{
		public CommandErrorEventArgs(object command, object parameter, Exception error)
		{
			Command = command;
			Parameter = parameter;
			Error = error;
		}

		public object Command { get; }

		public object Parameter { get; }

		public Exception Error { get; }

		public bool IsHandled { get; set; }
	}
}
