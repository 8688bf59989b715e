using System;

namespace Net.Tortevik.PRINORA.Context.ChannelToService
{
	/// <summary>A notification of the service: the callback operation's name and its arguments.</summary>
	public class CallbackEventArgs : EventArgs
	{
		public CallbackEventArgs(string name, object[] args)
		{
			Name = name;
			Args = args ?? new object[0];
		}

		public string Name { get; }

		public object[] Args { get; }
	}
}
