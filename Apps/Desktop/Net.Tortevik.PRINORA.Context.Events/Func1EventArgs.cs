using System;

namespace Net.Tortevik.PRINORA.Context.Events
{
	/// <summary>An event that asks its listener for a result (<see cref="Result"/>) from one value.</summary>
	public class Func1EventArgs<TResult, TArgument> : EventArgs
	{
		public Func1EventArgs(TArgument argument)
		{
			Argument = argument;
		}

		public TArgument Argument { get; }

		public TResult Result { get; set; }

		/// <summary>Runs the action on these arguments and gives them back, to read the result after.</summary>
		public Func1EventArgs<TResult, TArgument> With(Action<Func1EventArgs<TResult, TArgument>> action)
		{
			action(this);
			return this;
		}
	}
}
