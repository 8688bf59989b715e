/*
 * Selects S3 bucket addressing: the bucket name goes either in the host name or in the URL path.
 */
using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.Destination.S3Compatible
{
	[DataContract]
	public enum S3AddressingMode : byte
	{
		[EnumMember]
		VirtualHostedStyle = 0,

		[EnumMember]
		PathStyle = 1
	}
}
