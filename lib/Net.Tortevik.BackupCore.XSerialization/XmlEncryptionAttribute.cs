using System;

namespace Net.Tortevik.BackupCore.XSerialization
{
	/// <summary>
	/// Marks a property whose value is written to XML encrypted; the name is the XML name of the
	/// value (the attribute or element that holds it).
	/// </summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
	public sealed class XmlEncryptionAttribute : Attribute
	{
		public XmlEncryptionAttribute(string name)
		{
			Name = name;
		}

		public string Name { get; }
	}
}
