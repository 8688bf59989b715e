/*
 * Gathers monitoring data about local drives and SQL Server instances and pushes a payload to a
 * remote monitoring service. SendMonitoringInfo sends the caller's payload through a client that
 * CreateClient builds. GetDriveInfos reports the size of each ready, non-CD drive in megabytes.
 * GetInfoOfAllDbms opens a connection per credential, impersonating the credential's Windows user
 * when needed. It lists the accessible online databases that the caller's predicate allows, then
 * fills in the file sizes and index fragmentation for each one. A failure on one database is
 * stored in that database's error fields, while a connection failure drops the whole server from
 * the results.
 */
namespace Tortevik.Net.DorneDex.Service.MonitoringDataBase {
    using global::Net.Tortevik.DorneDex.Job.Core;
    using global::Net.Tortevik.DorneDex.Job.Core.Ext;
    using global::Tortevik.NET.DorneDex.Job.Sql.Business;
    using global::Tortevik.NET.DorneDex.Job.Sql.Impl;
    using global::Net.Tortevik.DorneDex.Log.ClientContent.Credentials;
    using global::Net.Tortevik.DorneDex.Log.MonitoringDataBase;
    using NLog;
    using User = global::Net.Tortevik.DorneDex.Defs.Native.WindowsImpersonationContextFacade;
    using MonitoringDataBaseClient = global::Net.Tortevik.DorneDex.Web.Client.MonitoringDataBase.MonitoringDataBaseClient;
    using global::Net.Tortevik.DorneDex.Tools.Wcf;
    using global::Net.Tortevik.DorneDex.Web.Client.Model;
    using Properties;
    using Ext;
    using System;
    using System.Data.SqlClient;
    using System.Linq;
    using System.Collections.Generic;


    public partial class MonitoringDataBaseSourceHandler {

        /// <summary>
        /// CreateClient is passed as the client factory for WcfExtensions.UsingA, so the client
        /// comes from ServiceProvider; any exception that reaches this method is logged and
        /// rethrown to the caller.
        /// </summary>
        public void SendMonitoringInfo(string agentKey, string dataInformation) {
            var log = Log;
            log.Debug("SendMonitoringInfo");
            try {
                WcfExtensions.UsingA<MonitoringDataBaseClient>(CreateClient, client => client.PutStatisicDataBase(agentKey, dataInformation), true, 3, 1000);
            }
            catch (Exception e) {
                log.Error(e, "SendMonitoringInfo");
                throw;
            }
        }

        public IEnumerable<DriveInfo> GetDriveInfos() {
            var log = Log;
            log.Debug("GetDriveInfos");
            try {
                // GetDrives runs here, but Where and Select are deferred, so the drive properties
                // are read only when the caller enumerates, outside this try/catch. IsReady comes
                // first so the size properties are never read on a drive that isn't ready.
                // Dividing bytes by 1048576 gives MB, e.g. 1073741824 bytes becomes 1024; used
                // size is total minus free.
                return System.IO.DriveInfo.GetDrives()
                    .Where(info => info.IsReady && info.DriveType != System.IO.DriveType.CDRom)
                    .Select(info => new DriveInfo() {
                        Name = info.Name,
                        Label = info.VolumeLabel,
                        FileInfo = new FileInfo() {
                            TotalSize = (decimal) info.TotalSize / 1048576,
                            UsedSize = (decimal) (info.TotalSize - info.TotalFreeSpace) / 1048576
                        }
                    });
            }
            catch (Exception e) {
                log.Error(e, "GetDriveInfos");
                throw;
            }
        }

        /// <summary>
        /// Earlier variant. It yields one entry for every credential, even one whose connection
        /// failed, in which case DataBases is empty; rows with an unknown file type are logged and
        /// skipped.
        /// </summary>
        [Obsolete("Use GetInfoOfAllDbms instead")]
        protected static IEnumerable<DBSMInfo> GetInfoOfAllDbms_v1(LocalSqlJobCredentialsInfo[] credentials) {
            var log = Log;
            foreach (var credential in credentials) {
                JobCredentials cred;
                DatabaseConnectionInfo conInfo;
                credential.Extract(out cred, out conInfo);

                var dataBaseInfoList = new List<MonitoringDataBaseExternal.InfoOfFileDb>();

                try {
                    // A using on a null expression is legal C#, so impersonation happens only for
                    // integrated security, and the connection opens under that identity. The
                    // connection is disposed before the impersonation ends.
                    using (conInfo.IntegratedSecurity ? new User(cred) : null) {
                        using (var connection = SqlServerHelper.CreateSqlConnection(conInfo, "master", true)) {
                            try {
                                log.Debug("{0}. Checking state... Credential.Name: \"{1}\"", "GetInfoOfAllDbms", credential.Name);

                                connection.Open();

                                using (var command = SqlServerHelper.CreateCommand(connection, Resources.GetInfOfDBMS)) {
                                    using (var reader = command.ExecuteReader()) {
                                        while (reader.Read()) {
                                            try {
                                                dataBaseInfoList.Add(MonitoringDataBaseExternal.ToDataBaseInf(reader));
                                            }
                                            catch(MonitoringDataBaseExternal.UnknowFileTypeException ufException) {
                                                log.Debug("{0}. Unknow file type exception. FileType: {1}", "GetInfoOfAllDbms", ufException.FileType);
                                            }
                                        }
                                    }
                                }
                            }
                            catch (SqlException e) {
                                log.Error(e, "{0}. Failed to check sql state.", "GetInfoOfAllDbms");
                            }
                        }
                    }
                }
                catch (Exception e) {
                    log.Error(e, "{0}. Error to connection or auth to sql server.", "GetInfoOfAllDbms");
                }

                // The yield sits outside the try because C# does not allow yield return inside a
                // try block that has a catch clause.
                yield return new DBSMInfo {
                    Name = conInfo.Server,
                    DataBases = MonitoringDataBaseExternal.ToDataBaseInf(dataBaseInfoList).ToList()
                };
            }
        }

        /// <summary>
        /// For each credential, isDatabaseMonitoringAllowed is called with the credential's local
        /// id and each database name, and only the databases it accepts are measured.
        /// </summary>
        protected static IEnumerable<DBSMInfo> GetInfoOfAllDbms(LocalSqlJobCredentialsInfo[] credentials, Func<long, string, bool> isDatabaseMonitoringAllowed) {
            var log = Log;
            foreach (var credential in credentials) {
                JobCredentials cred;
                DatabaseConnectionInfo conInfo;
                credential.Extract(out cred, out conInfo);
                
                // JobCredentialsId is set only when the credential has an id with a global id;
                // otherwise it is null.
                var connectionItem = new DBSMInfo {
                    JobCredentialsId = (credential.Id?.ExistGlobalId ?? false) ? credential.Id.GlobalId : (long?)null,
                    Name = conInfo.Server,
                    ServerType = (byte) conInfo.ServerType,
                    DataBases = new List<DataBaseInfo>()
                };
                try {
                    using (conInfo.IntegratedSecurity ? new User(cred) : null) {
                        using (var connection = SqlServerHelper.CreateSqlConnection(conInfo, "master", true)) {
                            log.Debug("{0}. Connect to DBMS... Credential.Name: \"{1}\"", "GetInfoOfAllDbms", credential);

                            connection.Open();

                            // One command, created with empty text, is reused for every query, so
                            // all queries run on this one open connection.
                            using (var command = SqlServerHelper.CreateCommand(connection, string.Empty)) {

                                // Limits the list to online databases the login can access, so the
                                // later USE statements target reachable databases.
                                command.CommandText = @"
                                SELECT [name] AS DbName, [database_id] AS DbId 
                                FROM [sys].[databases] 
                                WHERE 
                                    has_dbaccess([name]) = 1 
                                    AND state_desc = 'ONLINE'";

                                // ToList finishes reading the results before the same command is
                                // reused. Each DbItem starts at zero sizes, so a database whose
                                // later queries fail still reports zeros.
                                var dbList = SqlServerHelper.SqlQuery<DbInfo>(command)
                                    .Where(p => isDatabaseMonitoringAllowed(credential.Id.LocalId, p.DbName))
                                    .Select(p => new {
                                        p.DbId,
                                        p.DbName,
                                        DbItem = new DataBaseInfo {
                                            Name = p.DbName,
                                            DataFileInfo = new FileInfo {
                                                TotalSize = 0,
                                                UsedSize = 0
                                            },
                                            LogFileInfo = new FileInfo {
                                                TotalSize = 0,
                                                UsedSize = 0
                                            },
                                            IndexFragmentation = 0
                                        }
                                    }).ToList();

                                // The same DataBaseInfo objects are shared with dbList, so values
                                // written later through item.DbItem appear in connectionItem.
                                dbList.ForEach(p => connectionItem.DataBases.Add(p.DbItem));

                                foreach (var item in dbList) {
                                    // USE changes the connection's current database, and closing
                                    // brackets are doubled, so the name a]b becomes [a]]b]. Sizes
                                    // are counted in 8 KB pages, and dividing by 128 gives MB,
                                    // e.g. 2560 pages become 20 MB.
                                    command.CommandText = $@"
                                    USE [{item.DbName.Replace("]", "]]")}];
                            
                                    SELECT
                                        f.[type] as FileType,
	                                    sum(f.[size] / 128.0) AS TotalSize,
	                                    sum(fileproperty(f.[name], 'SpaceUsed') / 128.0) AS UsedSize
                                    FROM [sys].[database_files] f
                                    GROUP BY f.[type]";
                                    try {
                                        var info = SqlServerHelper.SqlQuery<DatabaseFileInfo>(command).ToList();

                                        // Rows are matched by file type and summed;
                                        // DefaultIfEmpty(0) makes the sum 0 when there is no file
                                        // of that type, and results are rounded to 4 decimals.
                                        item.DbItem.DataFileInfo.TotalSize = Math.Round(info.Where(p => p.FileType == DatabaseFileInfo.FILE_TYPE_DATA).Select(p => p.TotalSize).DefaultIfEmpty(0).Sum(), 4);
                                        item.DbItem.DataFileInfo.UsedSize = Math.Round(info.Where(p => p.FileType == DatabaseFileInfo.FILE_TYPE_DATA).Select(p => p.UsedSize).DefaultIfEmpty(0).Sum(), 4);

                                        item.DbItem.LogFileInfo.TotalSize = Math.Round(info.Where(p => p.FileType == DatabaseFileInfo.FILE_TYPE_LOG).Select(p => p.TotalSize).DefaultIfEmpty(0).Sum(), 4);
                                        item.DbItem.LogFileInfo.UsedSize = Math.Round(info.Where(p => p.FileType == DatabaseFileInfo.FILE_TYPE_LOG).Select(p => p.UsedSize).DefaultIfEmpty(0).Sum(), 4);
                                    } catch(Exception e) {
                                        // The same message goes on both data and log info; any
                                        // sizes already assigned before the exception stay as they
                                        // are.
                                        item.DbItem.DataFileInfo.ErrorMessage = e.Message;
                                        item.DbItem.LogFileInfo.ErrorMessage = e.Message;
                                    }
                                }

                                foreach (var item in dbList) {
                                    // Gives a page-weighted average. For example, 100 pages at 10%
                                    // and 300 pages at 50% give (1000+15000)/400 = 40. The
                                    // database id is numeric and is formatted straight into the
                                    // text.
                                    command.CommandText =
                                        $@"
                                    SELECT sum([page_count] * [avg_fragmentation_in_percent]) / sum([page_count])
                                    FROM [sys].[dm_db_index_physical_stats] ({item.DbId:d}, null, null, null, null) 
                                    WHERE [page_count] > 0";

                                    try {
                                        var res = command.ExecuteScalar();
                                        // With no index rows, both sums are NULL, so the scalar is
                                        // DBNull and fragmentation is reported as 0.
                                        item.DbItem.IndexFragmentation = res == DBNull.Value ? 0 : Math.Round(Convert.ToDecimal(res), 4);
                                    }
                                    catch (Exception e) {
                                        item.DbItem.IndexFragmentationErrorMessage = e.Message;
                                    }
                                }
                            }
                            try {
                                // Clears the pooled connections for this connection string once
                                // the work is done. Any exception here is swallowed, so it cannot
                                // discard the server's results.
                                SqlConnection.ClearPool(connection);
                            }
                            catch {
                                // ignored
                            }
                        }
                    }
                }
                catch (Exception e) {
                    // Setting the item to null omits this server entirely, and any partial data
                    // collected before the failure is dropped.
                    connectionItem = null;
                    log.Error(e, "{0}. Failed to connect or auth to DBMS. Credential.Name: \"{1}\"", "GetInfoOfAllDbms", credential.Name);
                }
                // The yield is placed after the try/catch because of the same C# restriction on
                // yield inside a try with a catch.
                if(connectionItem != null) 
                    yield return connectionItem;
            }
        }

        /// <summary>
        /// Used as the factory in SendMonitoringInfo.
        /// </summary>
        protected MonitoringDataBaseClient CreateClient() {
            return ServiceProvider.CreateMonitoringDataBaseClient();
        }

        /// <summary>
        /// GetCurrentClassLogger runs on every access, so each method reads it once into a local
        /// variable.
        /// </summary>
        private static Logger Log => LogManager.GetCurrentClassLogger();
    }
}
