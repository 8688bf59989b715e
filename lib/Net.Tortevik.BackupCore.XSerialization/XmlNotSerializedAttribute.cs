using System;

namespace Net.Tortevik.BackupCore.XSerialization
{
	/// <summary>
	/// Marks a member that is never written to nor read from XML.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
	public sealed class XmlNotSerializedAttribute : Attribute
	{
	}
}
