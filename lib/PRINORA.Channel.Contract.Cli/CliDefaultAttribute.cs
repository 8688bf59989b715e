using System;

namespace PRINORA.Channel.Contract.Cli
{
	/// <summary>
	/// The value the marked property takes when its switch is not given.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
	public sealed class CliDefaultAttribute : Attribute
	{
		public CliDefaultAttribute(object value)
		{
			Value = value;
		}

		public object Value { get; }
	}
}
