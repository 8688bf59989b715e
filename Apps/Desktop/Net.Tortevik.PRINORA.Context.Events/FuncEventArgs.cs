using System;

namespace Net.Tortevik.PRINORA.Context.Events
{
	/// <summary>An event whose listener answers a value (left default when nobody sets it).</summary>
	public class FuncEventArgs<TResult> : EventArgs
	{
		public TResult Value { get; set; }
	}
}
