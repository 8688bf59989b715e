using System.Data.SqlClient;
using System.IO;
using Net.Tortevik.DorneDex.Provider.Context;
using Net.Tortevik.DorneDex.Tools.Wcf;
using Net.Tortevik.DorneDex.Defs.Communication;

namespace Tortevik.NET.DorneDex.Job.Sql.Impl.Ext
{
	/// <summary>
	/// Connection strings and backup folders of the SQL connection settings.
	/// </summary>
	public static class DatabaseConnectionInfoExt
	{
		/// <summary>
		/// The connection string of a native (local) connection; an empty server is this machine's
		/// default instance ("."), an empty database the login's default.
		/// </summary>
		public static string CreateConnectionString(DatabaseConnectionInfo connectionInfo, string initialDatabase, bool asynchronousProcessing = true)
		{
			return CreateConnectionString(string.IsNullOrEmpty(connectionInfo.Server) ? "." : connectionInfo.Server, connectionInfo.IntegratedSecurity, connectionInfo.UserName, connectionInfo.Password,
				connectionInfo.Timeout, connectionInfo.Encrypt, connectionInfo.TrustServerCertificate, initialDatabase);
		}

		/// <summary>The connection string of a remote (scripted) connection.</summary>
		public static string CreateConnectionString(RemoteDatabaseConnectionInfo connectionInfo, string initialDatabase, bool asynchronousProcessing = true)
		{
			return CreateConnectionString(connectionInfo.Server, connectionInfo.IntegratedSecurity, connectionInfo.UserName, connectionInfo.Password,
				connectionInfo.Timeout, connectionInfo.Encrypt, connectionInfo.TrustServerCertificate, initialDatabase);
		}

		/// <summary>
		/// Windows authentication or the SQL login; the timeout (seconds) is the connect timeout.
		/// </summary>
		public static string CreateConnectionString(string server, bool integratedSecurity, string userName, string password, int timeout, bool encrypt, bool trustServerCertificate, string initialDatabase)
		{
			var builder = new SqlConnectionStringBuilder
			{
				DataSource = server ?? string.Empty,
				IntegratedSecurity = integratedSecurity,
				ConnectTimeout = timeout > 0 ? timeout : 15,
				Encrypt = encrypt,
				TrustServerCertificate = trustServerCertificate,
				ApplicationName = "DorneDex"
			};
			if (!string.IsNullOrEmpty(initialDatabase))
				builder.InitialCatalog = initialDatabase;
			if (!integratedSecurity)
			{
				builder.UserID = userName ?? string.Empty;
				builder.Password = password ?? string.Empty;
			}

			return builder.ConnectionString;
		}

		/// <summary>
		/// Where a job keeps its backups on this machine: the agent's working folder
		/// (WORKINGDIR\Producer\Product\backup) when one is set, else the common backup folder
		/// under <paramref name="subFolder"/>.
		/// </summary>
		public static string GetBackupFolder(string subFolder)
		{
			var profile = WcfExtensions.UsingF(LocalChannels.CreateConfigurationServiceFactory(), f => f.GetAgentProfile(), true);
			if (string.IsNullOrWhiteSpace(profile?.WorkingDir))
				return global::Net.Tortevik.DorneDex.Job.Business.Common.Job.WorkingFolders.GetCommonBackupFolder(subFolder);

			var productInfo = ProductInfo.ProductProvider.ProductInfo;
			return Path.Combine(profile.WorkingDir, productInfo.ProducerName, productInfo.ProductName, "backup");
		}
	}
}
