using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Context.Context.Data.Ext;
using Net.Tortevik.DorneDex.Log.ClientContent;
using Net.Tortevik.DorneDex.Log.Core;
using Tortevik.SqlServerMeta;
using NLog;

namespace Net.Tortevik.DorneDex.Context.Context.Data
{
	public partial class ClientContentDatabaseHandler
	{
		/// <summary>
		/// The short information of every job of the context database, read afresh on each access.
		/// </summary>
		public IEnumerable<IJobShortInfo> JobShortInfo
		{
			get
			{
				using (var connection = this.DatabaseHandler.CreateDbConnection())
				{
					// The array is complete before the connection is disposed, so the result
					// outlives it.
					return LoadJobShortInfos(connection);
				}
			}
		}

		private IJobShortInfo[] LoadJobShortInfos(DbConnection connection, TransactionHandler transaction = null)
		{
			var result = new List<IJobShortInfo>();
			// UseTransaction may return null; only a handler opened here is committed, and only
			// after all rows are read.
			using (var transactionHandler = this.DatabaseHandler.UseTransaction(connection, transaction))
			{
				using (var cmd = connection.CreateCommand())
				{
					cmd.CommandText = "select [JobId], [JobGlobalId], [Oid], [JobType], [JobName], [ServerType], [IsScheduled], [JobCredentialsId] from [Job]";
					using (var reader = cmd.ExecuteReader())
					{
						while (reader.Read())
						{
							result.Add(new global::Net.Tortevik.DorneDex.Log.Core.JobShortInfo
							{
								// NULL columns fall back to defaults: global id 0, job type 0, not
								// scheduled, credentials 0. Convert.ToByte takes whatever integer
								// type the provider returns and throws above 255.
								Id = new JobId(reader.GetInt32(0), reader.IsDBNull(1) ? 0 : reader.GetInt32(1)),
								Oid = reader.IsDBNull(2) ? null : reader.GetString(2),
								JobType = reader.IsDBNull(3) ? (byte)0 : Convert.ToByte(reader.GetValue(3)),
								Name = reader.IsDBNull(4) ? null : reader.GetString(4),
								ServerType = reader.IsDBNull(5) ? (ServerType?)null : (ServerType)Convert.ToByte(reader.GetValue(5)),
								IsScheduled = !reader.IsDBNull(6) && Convert.ToBoolean(reader.GetValue(6)),
								JobCredentialsLocalId = reader.IsDBNull(7) ? 0 : reader.GetInt64(7)
							});
						}
					}
				}

				transactionHandler?.Commit();
			}

			Log.Trace("{0}. Return: \"{1}\" jobs.", nameof(LoadJobShortInfos), result.Count);
			return result.ToArray();
		}

		/// <summary>
		/// Every stored credentials record with its secrets, of the given server types (untyped
		/// records go with any; none given: all); with usedOnly, only those a job uses.
		/// </summary>
		private JobCredentialsShortInfo[] LoadAllJobCredentialsInfo(
			bool usedOnly,
			ServerType[] serverTypes,
			DbConnection connection,
			TransactionHandler transaction = null)
		{
			var conditions = new List<string>();
			if (serverTypes != null && serverTypes.Length > 0)
			{
				// Untyped records match any filter, so Undefined is added once if it is missing.
				var types = serverTypes.Contains(ServerType.Undefined) ? serverTypes : serverTypes.Concat(new[] { ServerType.Undefined });
				// The list holds the types' byte values, written into the SQL text.
				conditions.Add("[ServerType] in (" + string.Join(",", types.Select(x => (byte)x)) + ")");
			}

			if (usedOnly)
			{
				// Jobs without credentials are left out of the subquery.
				conditions.Add("[JobCredentialsId] in (select [JobCredentialsId] from [Job] where [JobCredentialsId] is not null)");
			}

			// With no filter there is no where clause, and every record is returned.
			var where = conditions.Count == 0 ? string.Empty : "where " + string.Join(" and ", conditions);
			var result = new List<JobCredentialsShortInfo>();
			using (var transactionHandler = this.DatabaseHandler.UseTransaction(connection, transaction))
			{
				using (var cmd = connection.CreateCommand())
				{
					cmd.CommandText = $"select [JobCredentialsId], [Name], [Version], [JobCredentials], [SqlConnection], [ServerType], [Oid], [JobCredentialsGlobalId] from [JobCredentials] {where}";
					using (var reader = cmd.ExecuteReader())
					{
						var factory = new JobCredentialsFactory(reader);
						while (reader.Read())
						{
							result.Add(factory.Create());
						}
					}
				}

				transactionHandler?.Commit();
			}

			Log.Debug("{0}. Return: \"{1}\" records.", nameof(LoadAllJobCredentialsInfo), result.Count);
			return result.ToArray();
		}
	}
}
