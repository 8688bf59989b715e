using System;

namespace DorneDex.App.Context.Model.Common
{
	/// <summary>
	/// Marks a computed property (e.g. IsSSHHostNameValid) whose value depends on others:
	/// DataModel announces it again after any other property of the model changes.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public sealed class ClearPropertyAttribute : Attribute
	{
	}
}
