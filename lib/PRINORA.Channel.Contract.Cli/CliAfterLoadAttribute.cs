using System;

namespace PRINORA.Channel.Contract.Cli
{
	/// <summary>
	/// Marks a parameterless method to run once every switch (and default) has been loaded.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
	public sealed class CliAfterLoadAttribute : Attribute
	{
	}
}
