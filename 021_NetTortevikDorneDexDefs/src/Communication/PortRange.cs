/*
 * Serializable port setting that holds a RangeType plus an optional single Port and an optional
 * PortMin/PortMax pair.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Net.Tortevik.DorneDex.Defs.Communication
{
	[DataContract]
	public class PortRange
	{

		[XmlAttribute( "RangeType" )]
		[DataMember]
		public PortRangeType RangeType { get; set; }

		/// <summary>
		/// Nullable, so an unset port stays distinct from zero.
		/// </summary>
		[XmlAttribute( "Port" )]
		[DataMember]
		public int? Port { get; set; }

		[XmlAttribute( "PortMin" )]
		[DataMember]
		public int? PortMin { get; set; }

		[XmlAttribute( "PortMax" )]
		[DataMember]
		public int? PortMax { get; set; }
	}
}
