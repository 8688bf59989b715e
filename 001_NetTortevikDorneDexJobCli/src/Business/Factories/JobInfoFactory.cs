/*
 * Creates an empty IJobInfo of the class matching a server type, using the same mapping as the
 * lambda in JobInfoExt except for Undefined.
 */
using System;
using Tortevik.NET.DorneDex.Job.MySql.impl;
using Tortevik.NET.DorneDex.Job.PhpMySql.Impl;
using Tortevik.NET.DorneDex.Job.Sql.Impl;
using Tortevik.SqlServerMeta;
using DorneDex.Job.PostgreSql.Impl;
using DorneDex.Job.PostgreSql.Impl.Local;
using Net.Tortevik.DorneDex.Job.Business.Interface;

namespace Net.Tortevik.DorneDex.Job.Cli.Business.Factories
{
    public static class JobInfoFactory
    {
        public static IJobInfo CreateJobInfo(ServerType serverType)
        {
            IJobInfo jobInfo;

            // Undefined has no case here, so it throws along with any other unlisted value,
            // whereas JobInfoExt and JobFactory both map it to the SQL Server classes.
            switch (serverType)
            {
                case ServerType.LocalSqlServer:
                case ServerType.AzureSqlServer:
                case ServerType.AmazonRdsSqlServer:
                case ServerType.RemoteSqlServer:
                    jobInfo = new JobInfo();
                    break;
                case ServerType.MySqlServer:
                    jobInfo = new MySqlJobInfo();
                    break;
                case ServerType.PhpMyAdminServer:
                    jobInfo = new PhpMyAdminJobInfo();
                    break;
                case ServerType.PostgreSql:
                    jobInfo = new PostgreSqlJobInfo();
                    break;
                case ServerType.LocalPostgreSql:
                    jobInfo = new LocalPostgreSqlJobInfo();
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(serverType), serverType,
                        $"Type of server is unsupported. Class: {typeof(JobInfoFactory)}");
            }

            return jobInfo;
        }
    }
}
