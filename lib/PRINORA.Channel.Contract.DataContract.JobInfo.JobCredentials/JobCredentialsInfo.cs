using System.Runtime.Serialization;
using Tortevik.SqlServerMeta;

namespace PRINORA.Channel.Contract.DataContract.JobInfo.JobCredentials
{
	/// <summary>
	/// The server connection a backup job uses, as the job page names it: the stored credentials'
	/// local id, the kind of server, the connection's name and its account (no password).
	/// </summary>
	[DataContract]
	public class JobCredentialsInfo
	{
		[DataMember]
		public long CredentialsId { get; set; }

		[DataMember]
		public ServerType ServerType { get; set; }

		[DataMember]
		public string Name { get; set; }

		[DataMember]
		public bool IsIntegratedSecurity { get; set; }

		[DataMember]
		public string UserName { get; set; }
	}
}
