using System.Runtime.Serialization;
using PRINORA.Channel.Contract.DataContract.Credentials;

namespace PRINORA.Channel.Contract.DataContract.JobInfo.JobCredentials
{
	/// <summary>What a test of a database connection needs: the connection, and the Windows account to test it under (none for the service's).</summary>
	[DataContract]
	public class CredentialsTestArgsInfo
	{
		[DataMember]
		public CredentialsShortInfo Credentials { get; set; }

		[DataMember]
		public SystemCredentialsInfo SystemCredentials { get; set; }
	}
}
