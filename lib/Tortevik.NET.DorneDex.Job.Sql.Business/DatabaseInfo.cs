using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Net.Tortevik.DorneDex.Messages.Data.Environment;
using Tortevik.NET.DorneDex.Job.Sql.Impl;

namespace Tortevik.NET.DorneDex.Job.Sql.Business
{
	/// <summary>
	/// The databases of a local SQL Server with their files, as the service reports them in its
	/// environment response.
	/// </summary>
	public static class DatabaseInfo
	{
		private const string FilesQuery =
			"SELECT d.name, s.name, f.type, f.name, f.physical_name FROM sys.databases d " +
			"LEFT JOIN sys.databases s ON s.database_id = d.source_database_id " +
			"LEFT JOIN sys.master_files f ON f.database_id = d.database_id ORDER BY d.name, f.file_id";

		/// <summary>
		/// Every database of the server (or only those named in <paramref name="databases"/>, when
		/// any are named) with its files; SourceDatabaseName is set for a snapshot. When the server
		/// can't be read, one entry per named database carries the error.
		/// </summary>
		public static List<ResponseEnvironmentDataInfo.LocalSqlServerDatabaseInfo> GetSqlDatabasesInfo(DatabaseConnectionInfo connectionInfo, params string[] databases)
		{
			var wanted = databases != null && databases.Length > 0 ? new HashSet<string>(databases, StringComparer.OrdinalIgnoreCase) : null;
			var result = new Dictionary<string, ResponseEnvironmentDataInfo.LocalSqlServerDatabaseInfo>(StringComparer.OrdinalIgnoreCase);
			try
			{
				using (var connection = new SqlConnection(SqlEnvironment.CreateConnectionString(connectionInfo, connectionInfo.Server)))
				using (var command = connection.CreateCommand())
				{
					command.CommandTimeout = connectionInfo.Timeout;
					command.CommandText = FilesQuery;
					connection.Open();
					using (var reader = command.ExecuteReader())
					{
						while (reader.Read())
						{
							var name = reader.GetString(0);
							if (wanted != null && !wanted.Contains(name))
								continue;
							if (!result.TryGetValue(name, out var info))
							{
								info = new ResponseEnvironmentDataInfo.LocalSqlServerDatabaseInfo
								{
									Name = name,
									SourceDatabaseName = reader.IsDBNull(1) ? null : reader.GetString(1),
									Files = new List<ResponseEnvironmentDataInfo.LocalSqlServerDatabaseFileInfo>()
								};
								result.Add(name, info);
							}
							if (!reader.IsDBNull(2))
								info.Files.Add(new ResponseEnvironmentDataInfo.LocalSqlServerDatabaseFileInfo
								{
									Type = reader.GetByte(2),
									Name = reader.GetString(3),
									Path = reader.GetString(4)
								});
						}
					}
				}
			}
			catch (Exception error)
			{
				return (wanted ?? Enumerable.Empty<string>())
					.Select(p => new ResponseEnvironmentDataInfo.LocalSqlServerDatabaseInfo { Name = p, Error = error.Message })
					.ToList();
			}
			return result.Values.ToList();
		}
	}
}
