/*
 * Creates the IJob implementation for a server type and passes the given job info to its
 * constructor. All four SQL Server variants share SqlJob, and the MySQL, phpMyAdmin, PostgreSQL
 * and local PostgreSQL types each have their own class. Undefined also falls back to SqlJob but
 * logs a warning first. Any other value throws ArgumentOutOfRangeException.
 */
using System;
using System.Runtime.CompilerServices;
using NLog;
using Tortevik.NET.DorneDex.Job.MySql.impl;
using Tortevik.NET.DorneDex.Job.PhpMySql.Impl;
using Tortevik.NET.DorneDex.Job.Sql.Impl;
using Tortevik.SqlServerMeta;
using DorneDex.Job.PostgreSql.Impl;
using DorneDex.Job.PostgreSql.Impl.Local;
using Net.Tortevik.DorneDex.Job.Business.Interface;

namespace Net.Tortevik.DorneDex.Job.Cli.Business.Factories
{
    public static class JobFactory
    {
        public static IJob CreateJob(ServerType serverType, IJobInfo jobInfo)
        {
            IJob job;

            switch (serverType)
            {
                case ServerType.LocalSqlServer:
                case ServerType.AzureSqlServer:
                case ServerType.AmazonRdsSqlServer:
                case ServerType.RemoteSqlServer:
                    job = new SqlJob(jobInfo);
                    break;
                case ServerType.MySqlServer:
                    job = new MySqlJob(jobInfo);
                    break;
                case ServerType.PhpMyAdminServer:
                    job = new PhpMyAdminJob(jobInfo);
                    break;
                case ServerType.PostgreSql:
                    job = new PostgreSqlJob(jobInfo);
                    break;
                case ServerType.LocalPostgreSql:
                    job = new LocalPostgreSqlJob(jobInfo);
                    break;
                // This mirrors JobInfoExt, where Undefined likewise maps to the SQL Server
                // JobInfo.
                case ServerType.Undefined:
                    Log.Warn("{0}. Undefined server type. Create SQL job.", nameof(CreateJob));
                    job = new SqlJob(jobInfo);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(serverType), serverType,
                        $"The server type is not supported. Class: {typeof(JobFactory)}.");
            }

            return job;
        }

        /// <summary>
        /// The logger is looked up through LogManager on each access rather than kept in a field.
        /// </summary>
        private static Logger Log => LogManager.GetCurrentClassLogger();
    }
}
