using System;

namespace Net.Tortevik.PRINORA.Context.Events
{
	/// <summary>An event that hands three values to its listeners.</summary>
	public class Action3EventArgs<T1, T2, T3> : EventArgs
	{
		public Action3EventArgs(T1 argument1, T2 argument2, T3 argument3)
		{
			Argument1 = argument1;
			Argument2 = argument2;
			Argument3 = argument3;
		}

		public T1 Argument1 { get; }

		public T2 Argument2 { get; }

		public T3 Argument3 { get; }
	}
}
