using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.JobInfo.JobCredentials
{
	/// <summary>The account the service runs under.</summary>
	[DataContract]
	public class ServiceCredentialsInfo
	{
		[DataMember]
		public string UserName { get; set; }
	}
}
