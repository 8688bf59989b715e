using Net.Tortevik.DorneDex.Job.Business.Interface;
using Tortevik.SqlServerMeta;

namespace Tortevik.NET.DorneDex.Job.Sql.Impl
{
	/// <summary>
	/// The connection settings of a database in Azure SQL Database: a server reached as a client with a SQL
	/// login (stored as RemoteDatabaseConnectionInfo's attributes); its backups are scripts
	/// (RemoteDatabaseOperations), its server type AzureSqlServer.
	/// </summary>
	public class AzureDatabaseConnectionInfo : RemoteDatabaseConnectionInfo, IDatabaseConnectionInfo
	{
		public AzureDatabaseConnectionInfo()
		{
			Encrypt = true;
		}

		public AzureDatabaseConnectionInfo(string server, string userName, string password)
			: this()
		{
			Server = server;
			UserName = userName;
			Password = password;
		}

		public new ServerType ServerType => ServerType.AzureSqlServer;

		public new ServerType GetServerType() => ServerType;

		/// <summary>A copy of the settings (not the id, the subscribers or the operations).</summary>
		public new object Clone()
		{
			return new AzureDatabaseConnectionInfo(Server, UserName, Password)
			{
				Timeout = Timeout,
				Encrypt = Encrypt,
				TrustServerCertificate = TrustServerCertificate
			};
		}
	}
}
