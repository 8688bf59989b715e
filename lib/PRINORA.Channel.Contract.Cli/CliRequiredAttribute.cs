using System;

namespace PRINORA.Channel.Contract.Cli
{
	/// <summary>
	/// The marked property must be given on the command line; loading fails without it.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
	public sealed class CliRequiredAttribute : Attribute
	{
	}
}
