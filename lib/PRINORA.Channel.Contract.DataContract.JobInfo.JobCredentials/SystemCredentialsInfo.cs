using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.JobInfo.JobCredentials
{
	/// <summary>The Windows account a job runs under, and the account the service itself runs under (shown beside it).</summary>
	[DataContract]
	public class SystemCredentialsInfo
	{
		[DataMember]
		public LogOnType LogOnType { get; set; }

		[DataMember]
		public string DomainName { get; set; }

		[DataMember]
		public string UserName { get; set; }

		[DataMember]
		public string Password { get; set; }

		[DataMember]
		public string ServiceUserName { get; set; }
	}
}
