using System;

namespace Net.Tortevik.BackupCore.XSerialization
{
	/// <summary>
	/// Names the concrete type that a property's XML value is read into, where the property is
	/// declared as an interface, an abstract class or a collection interface.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
	public sealed class XmlDataTypeAttribute : Attribute
	{
		public XmlDataTypeAttribute(Type dataType)
		{
			DataType = dataType;
		}

		public Type DataType { get; }
	}
}
