using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.DownAlert
{
	/// <summary>Whether a mail is sent when this agent stops answering, and to which addresses (comma-separated).</summary>
	[DataContract]
	public class DownAlertInfo
	{
		[DataMember]
		public bool IsActiveDownAlert { get; set; }

		[DataMember]
		public string DownAlertEmailList { get; set; }
	}
}
