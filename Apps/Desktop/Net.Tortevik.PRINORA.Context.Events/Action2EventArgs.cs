using System;

namespace Net.Tortevik.PRINORA.Context.Events
{
	/// <summary>An event that hands two values to its listeners.</summary>
	public class Action2EventArgs<T1, T2> : EventArgs
	{
		public Action2EventArgs(T1 argument1, T2 argument2)
		{
			Argument1 = argument1;
			Argument2 = argument2;
		}

		public T1 Argument1 { get; }

		public T2 Argument2 { get; }
	}
}
