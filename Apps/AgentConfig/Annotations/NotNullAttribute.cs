using System;

namespace DorneDex.Agent.Config.Annotations
{
	/// <summary>
	/// Marks an element whose value is never null (read by code analysis only).
	/// </summary>
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property |
		AttributeTargets.Delegate | AttributeTargets.Field | AttributeTargets.Event)]
	public sealed class NotNullAttribute : Attribute
	{
	}
}
