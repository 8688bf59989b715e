/*
 * Picks the service flavor; Business, Enterprise and Edu share the values of Live, Graph and
 * Graph2.
 */
using System.Runtime.Serialization;

namespace Net.Tortevik.Client.OneDrive4Business.Business.Model
{
	[DataContract]
	public enum OneDriveForBusinessServiceType
	{
		[EnumMember]
		Live,
		[EnumMember]
		Graph,
		[EnumMember]
		Graph2,
		Business = Live,
		Enterprise = Graph,
		Edu = Graph2,
	}
}
