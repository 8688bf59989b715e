using System;

namespace PRINORA.Channel.Contract.Cli
{
	/// <summary>
	/// Names a command-line switch that fills the marked property, e.g. "--host" (the long form,
	/// isLongName true) or "-h" (the short form). A property may carry several.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = true, Inherited = true)]
	public sealed class CliArgumentAttribute : Attribute
	{
		public CliArgumentAttribute(string name, bool isLongName)
		{
			Name = name;
			IsLongName = isLongName;
		}

		/// <summary>The switch as typed, with its dashes.</summary>
		public string Name { get; }

		/// <summary>True for the long form that help texts show.</summary>
		public bool IsLongName { get; }
	}
}
