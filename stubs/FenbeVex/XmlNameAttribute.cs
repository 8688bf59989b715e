// Stand-in for FenbeVex.NetFx.Serialization (outside code, not served by NuGet): the attribute that
// names the field of a service's answer that a property is read from. Only what the Dropbox
// destination's answer classes use.
using System;

namespace FenbeVex.NetFx.Serialization
{
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Class, AllowMultiple = false)]
	public sealed class XmlNameAttribute : Attribute
	{
		public XmlNameAttribute(string name)
		{
			Name = name;
		}

		/// <summary>The field's name in the answer.</summary>
		public string Name { get; }
	}
}
