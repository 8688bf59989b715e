using System;

namespace Net.Tortevik.BackupCore.XSerialization
{
	/// <summary>
	/// The value a property has when its XML holds none; a property equal to it is not written.
	/// With <see cref="SourceType"/> set, <see cref="Value"/> names a constant, field or property
	/// of that type that holds the default.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
	public sealed class XmlDefaultValueAttribute : Attribute
	{
		public XmlDefaultValueAttribute(object value)
		{
			Value = value;
		}

		public object Value { get; }

		public Type SourceType { get; set; }
	}
}
