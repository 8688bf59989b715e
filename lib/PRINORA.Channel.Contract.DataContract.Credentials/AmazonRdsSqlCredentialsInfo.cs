using System.Runtime.Serialization;
using Tortevik.SqlServerMeta;

namespace PRINORA.Channel.Contract.DataContract.Credentials
{
	/// <summary>An Amazon RDS for SQL Server database server, by SQL login.</summary>
	[DataContract]
	public class AmazonRdsSqlCredentialsInfo : CredentialsShortInfo
	{
		public AmazonRdsSqlCredentialsInfo()
		{
			ServerType = ServerType.AmazonRdsSqlServer;
		}

		[DataMember]
		public string ServerName { get; set; }

		[DataMember]
		public string UserName { get; set; }

		[DataMember]
		public string Password { get; set; }
	}
}
