using System;

namespace DorneDex.Agent.Config.Annotations
{
	/// <summary>
	/// Indicates that the value of the marked element could be retrieved by some value provider.
	/// 'Name' parameter allows to state the name of value provider explicitly.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Parameter, AllowMultiple = true)]
	public sealed class ValueProviderAttribute : Attribute
	{
		/// <summary>
		/// The name states the value provider explicitly.
		/// </summary>
		public ValueProviderAttribute([NotNull] string name)
		{
			Name = name;
		}

		[NotNull]
		public string Name { get; private set; }
	}
}
