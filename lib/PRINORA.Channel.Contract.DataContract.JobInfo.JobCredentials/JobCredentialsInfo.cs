using System.Runtime.Serialization;
using Tortevik.SqlServerMeta;

namespace PRINORA.Channel.Contract.DataContract.JobInfo.JobCredentials
{
	/// <summary>
	/// The database server credentials of a job as the desktop app shows them: the local id, the
	/// server kind, the name and the user (never the password).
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
