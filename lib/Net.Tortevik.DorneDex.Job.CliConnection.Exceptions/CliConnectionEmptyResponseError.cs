using System;

namespace Net.Tortevik.DorneDex.Job.CliConnection.Exceptions
{
	/// <summary>
	/// A query's client answered without the result table it was asked for (it printed only
	/// messages); the message holds what it printed.
	/// </summary>
	public class CliConnectionEmptyResponseError : InvalidOperationException
	{
		public CliConnectionEmptyResponseError(string message)
			: base(message)
		{
		}
	}
}
