using System.Runtime.Serialization;
using PRINORA.Channel.Contract.DataContract.Credentials;
using PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption.PostgreSql;
using Tortevik.SqlServerMeta;

namespace PRINORA.Channel.Contract.DataContract
{
	/// <summary>
	/// A MySQL server reached through its phpMyAdmin web page (HostName is the page's address).
	/// </summary>
	[DataContract]
	public class PhpMyAdminCredentialsInfo : CredentialsShortInfo
	{
		public PhpMyAdminCredentialsInfo()
		{
			ServerType = ServerType.PhpMyAdminServer;
		}

		[DataMember]
		public string HostName { get; set; }

		[DataMember]
		public string UserName { get; set; }

		[DataMember]
		public string Password { get; set; }

		[DataMember]
		public string MySqlInstanceName { get; set; }
	}
}
