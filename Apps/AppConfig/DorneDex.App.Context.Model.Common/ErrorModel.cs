using System;
using Net.Tortevik.DorneDex.Tools;

namespace DorneDex.App.Context.Model.Common
{
	/// <summary>
	/// An error as the error window shows it: the whole chain of messages.
	/// </summary>
	public class ErrorModel
	{
		public ErrorModel(Exception error)
		{
			Error = error ?? throw new ArgumentNullException(nameof(error));
			Message = error.GetFullMessage();
		}

		public Exception Error { get; }

		public string Message { get; }

		public override string ToString()
		{
			return Message;
		}
	}
}
