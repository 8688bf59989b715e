using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.JobInfo.Email
{
	/// <summary>
	/// The check of one address of a job's mail report, as the web service answered it: the
	/// address and why it was refused (empty when it was accepted).
	/// </summary>
	[DataContract]
	public class ValidationEmailResultInfo
	{
		[DataMember]
		public string EmailAddress { get; set; }

		[DataMember]
		public string Reason { get; set; }
	}
}
