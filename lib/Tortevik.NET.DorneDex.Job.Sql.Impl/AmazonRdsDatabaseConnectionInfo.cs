using Net.Tortevik.DorneDex.Job.Business.Interface;
using Tortevik.SqlServerMeta;

namespace Tortevik.NET.DorneDex.Job.Sql.Impl
{
	/// <summary>
	/// The connection settings of a database in Amazon RDS for SQL Server: a server reached as a client with a SQL
	/// login (stored as RemoteDatabaseConnectionInfo's attributes); its backups are scripts
	/// (RemoteDatabaseOperations), its server type AmazonRdsSqlServer.
	/// </summary>
	public class AmazonRdsDatabaseConnectionInfo : RemoteDatabaseConnectionInfo, IDatabaseConnectionInfo
	{
		public AmazonRdsDatabaseConnectionInfo()
		{
			Encrypt = true;
		}

		public AmazonRdsDatabaseConnectionInfo(string server, string userName, string password)
			: this()
		{
			Server = server;
			UserName = userName;
			Password = password;
		}

		public new ServerType ServerType => ServerType.AmazonRdsSqlServer;

		public new ServerType GetServerType() => ServerType;

		/// <summary>A copy of the settings (not the id, the subscribers or the operations).</summary>
		public new object Clone()
		{
			return new AmazonRdsDatabaseConnectionInfo(Server, UserName, Password)
			{
				Timeout = Timeout,
				Encrypt = Encrypt,
				TrustServerCertificate = TrustServerCertificate
			};
		}
	}
}
