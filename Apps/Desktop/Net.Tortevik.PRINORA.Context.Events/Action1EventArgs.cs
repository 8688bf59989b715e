using System;

namespace Net.Tortevik.PRINORA.Context.Events
{
	/// <summary>An event that hands one value to its listeners.</summary>
	public class Action1EventArgs<T> : EventArgs
	{
		public Action1EventArgs(T value)
		{
			Value = value;
		}

		public T Value { get; }
	}
}
