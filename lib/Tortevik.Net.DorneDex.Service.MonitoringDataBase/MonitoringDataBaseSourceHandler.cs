/*
 * Lists the local SQL Servers the agent holds credentials for, with the sizes of their databases.
 * Credentials and, in job-only mode, the jobs grouped by their credentials' local id are read
 * first, and the settings database is closed before any server is queried. A local filter then
 * decides each database, and the collected results are copied into DbServerInfo records.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Net.Tortevik.DorneDex.Context.Context.Data;
using Net.Tortevik.DorneDex.Job.Cli.Business.Ext;
using Net.Tortevik.DorneDex.Log.ClientContent.Credentials;
using Net.Tortevik.DorneDex.Log.MonitoringDataBase;
using Net.Tortevik.DorneDex.Messages.Data.Job;
using Tortevik.Net.DorneDex.Service.Context;
using ServerType = Tortevik.SqlServerMeta.ServerType;

namespace Tortevik.Net.DorneDex.Service.MonitoringDataBase
{
	public partial class MonitoringDataBaseSourceHandler
	{
		/// <summary>
		/// The size of the databases of each local SQL Server the agent has credentials for (servers
		/// it cannot reach are left out): every database, or with
		/// <paramref name="onlyJobDatabases"/> only those a backup job of those credentials backs up
		/// (all non-system ones less the excluded, or the ones it names).
		/// </summary>
		public IEnumerable<DbServerInfo> GetDbmsInfos(ServiceContext serviceContext, bool onlyJobDatabases)
		{
			LocalSqlJobCredentialsInfo[] credentials;
			// Stays empty unless onlyJobDatabases is set, so a lookup miss only matters in that
			// mode.
			var jobsByCredentials = new Dictionary<long, List<JobDataInfo>>();
			using (var databaseHandler = new ContextDatabaseHandler(serviceContext.Handler))
			{
				credentials = databaseHandler.ClientContent.LoadAllJobCredentialsInfo(false, new[] { ServerType.LocalSqlServer })
					.OfType<LocalSqlJobCredentialsInfo>()
					.ToArray();
				if (onlyJobDatabases)
				{
					// Jobs without credentials can match no server, so they are skipped.
					foreach (var jobData in databaseHandler.Jobs.LoadJobsData(true, false).Where(x => x.JobCredentialsId != null))
					{
						var key = jobData.JobCredentialsId.LocalId;
						if (!jobsByCredentials.TryGetValue(key, out var jobs))
							jobsByCredentials[key] = jobs = new List<JobDataInfo>();
						jobs.Add(jobData);
					}
				}
			}

			bool IsDatabaseMonitoringAllowed(long jobCredentialsLocalId, string databaseName)
			{
				if (!onlyJobDatabases)
					return true;
				if (!jobsByCredentials.TryGetValue(jobCredentialsLocalId, out var jobs))
					return false;
				foreach (var jobData in jobs)
				{
					// The job info is rebuilt for every database checked; jobs that are not
					// database backups have no DatabaseBackupInfo.
					var backupInfo = jobData.ToJobInfo(null, null).DatabaseBackupInfo;
					if (backupInfo == null)
						continue;
					// A system database passes only when named in Databases. Any other name passes
					// unless an exclude pattern matches anywhere in it: pattern "tmp" rejects both
					// "tmp_sales" and "old_tmp".
					var allowed = backupInfo.AllNonSystemDatabases
						? (!backupInfo.ConnectionInfo.DatabaseOperations.GetSystemDatabases().Contains(databaseName) || backupInfo.Databases.Contains(databaseName))
						  && !backupInfo.ExcludeDatabases.Any(p => Regex.IsMatch(databaseName, p))
						: backupInfo.Databases.Contains(databaseName);
					// One allowing job is enough.
					if (allowed)
						return true;
				}
				return false;
			}

			return GetInfoOfAllDbms(credentials, IsDatabaseMonitoringAllowed)
				.Select(x => new DbServerInfo
				{
					Name = x.Name,
					DataBases = x.DataBases,
					ServerType = x.ServerType,
					JobCredentialsId = x.JobCredentialsId
				});
		}
	}
}
