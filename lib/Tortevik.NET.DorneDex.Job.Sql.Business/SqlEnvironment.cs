using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Sql;
using System.Data.SqlClient;
using System.Linq;
using NLog;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Tortevik.NET.DorneDex.Job.Sql.Impl;
using Tortevik.NET.DorneDex.Job.Sql.Impl.Ext;
using Tortevik.SqlServerMeta;

namespace Tortevik.NET.DorneDex.Job.Sql.Business
{
	/// <summary>
	/// The SQL Servers this machine sees and their databases.
	/// </summary>
	public static class SqlEnvironment
	{
		private static Logger Log => LogManager.GetCurrentClassLogger();

		/// <summary>
		/// The SQL Server instances that answer the SQL Browser's broadcast: SERVER or
		/// SERVER\INSTANCE. Mono has no such lookup: there it finds none.
		/// </summary>
		public static IEnumerable<string> GetSqlServers()
		{
			DataTable table;
			try
			{
				table = SqlDataSourceEnumerator.Instance.GetDataSources();
			}
			catch (NotImplementedException)
			{
				return new string[0];
			}
			return table.Rows.Cast<DataRow>()
			            .Select(row => row["InstanceName"] is string instance && instance.Length > 0
				                           ? row["ServerName"] + "\\" + instance
				                           : row["ServerName"] as string)
			            .Where(name => !string.IsNullOrEmpty(name))
			            .Distinct(StringComparer.OrdinalIgnoreCase)
			            .ToList();
		}

		/// <summary>
		/// The databases of the server of <paramref name="connectionInfo"/>, each with the
		/// DATABASEPROPERTYEX values named in <paramref name="properties"/>. Stops (with what it has)
		/// once <paramref name="isCancelled"/> says so.
		/// </summary>
		public static Dictionary<string, DatabaseProperties> GetDatabases(IDatabaseConnectionInfo connectionInfo, string[] properties = null, Func<bool> isCancelled = null)
		{
			properties = properties ?? new string[0];
			var result = new Dictionary<string, DatabaseProperties>(StringComparer.OrdinalIgnoreCase);
			using (var connection = new SqlConnection(connectionInfo.GetConnectionString("master")))
			using (var command = connection.CreateCommand())
			{
				command.CommandTimeout = (connectionInfo as DatabaseConnectionInfo)?.Timeout ?? (connectionInfo as RemoteDatabaseConnectionInfo)?.Timeout ?? ConnectionDefs.LocalSqlShortTimeout;
				command.CommandText = "SELECT name" + string.Concat(properties.Select((p, i) => ", DATABASEPROPERTYEX(name, @p" + i + ")")) + " FROM sys.databases ORDER BY name";
				for (var i = 0; i < properties.Length; i++)
					command.Parameters.AddWithValue("@p" + i, properties[i]);
				connection.Open();
				using (var reader = command.ExecuteReader())
				{
					while (reader.Read())
					{
						if (isCancelled?.Invoke() == true)
							break;
						var values = new DatabaseProperties();
						for (var i = 0; i < properties.Length; i++)
							values.Set(properties[i], reader.GetValue(i + 1));
						result[reader.GetString(0)] = values;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Every server of <see cref="GetSqlServers"/> with its databases, reached with the login of
		/// <paramref name="connectionInfo"/>; a server that can't be read has null for its databases.
		/// </summary>
		public static Dictionary<string, Dictionary<string, DatabaseProperties>> GetAllDatabases(DatabaseConnectionInfo connectionInfo, string[] properties = null, Func<bool> isCancelled = null)
		{
			var result = new Dictionary<string, Dictionary<string, DatabaseProperties>>(StringComparer.OrdinalIgnoreCase);
			foreach (var server in GetSqlServers())
			{
				if (isCancelled?.Invoke() == true)
					break;
				var serverInfo = new DatabaseConnectionInfo
				{
					Server = server,
					IntegratedSecurity = connectionInfo.IntegratedSecurity,
					UserName = connectionInfo.UserName,
					Password = connectionInfo.Password,
					Timeout = connectionInfo.Timeout,
					Encrypt = connectionInfo.Encrypt,
					TrustServerCertificate = connectionInfo.TrustServerCertificate
				};
				try
				{
					result[server] = GetDatabases(serverInfo, properties, isCancelled);
				}
				catch (Exception e)
				{
					Log.Warn(e, "{0}. Can't read the databases. Server: \"{1}\".", nameof(GetAllDatabases), server);
					result[server] = null;
				}
			}
			return result;
		}

		internal static string CreateConnectionString(DatabaseConnectionInfo connectionInfo, string server)
		{
			return DatabaseConnectionInfoExt.CreateConnectionString(server, connectionInfo.IntegratedSecurity, connectionInfo.UserName, connectionInfo.Password,
				connectionInfo.Timeout, connectionInfo.Encrypt, connectionInfo.TrustServerCertificate, "master");
		}

		/// <summary>
		/// The system databases of a server type (Amazon RDS adds its rdsadmin database).
		/// </summary>
		public static IEnumerable<string> GetSystemDatabases(ServerType serverType = ServerType.LocalSqlServer)
		{
			yield return "master";
			yield return "model";
			yield return "msdb";
			yield return "tempdb";
			if (serverType == ServerType.AmazonRdsSqlServer)
				yield return "rdsadmin";
		}
	}
}
