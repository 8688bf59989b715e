using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract
{
	/// <summary>
	/// The state of an element as the desktop apps show it, with the message to show for an error.
	/// </summary>
	[DataContract]
	public class ElementInfo
	{
		[DataMember]
		public ElementStatus Status { get; set; }

		[DataMember]
		public string Message { get; set; }
	}
}
