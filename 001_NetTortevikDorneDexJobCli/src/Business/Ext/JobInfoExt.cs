/*
 * Converts a JobDataInfo into a concrete IJobInfo. The generic ToJobInfo receives a lambda that
 * picks the IJobInfo class for the server type, plus a serializer. If the caller passes no
 * serializer, one is created here with the encrypted flag and disposed in the finally block. A
 * serializer supplied by the caller is left open for the caller to reuse. After conversion, the
 * business JobType is set by casting the data job type.
 */
using System;
using Net.Tortevik.DorneDex.Messages.Data.Job;
using Net.Tortevik.DorneDex.Job.Business.Common.Scheduler;
using ScheduleInfo = Net.Tortevik.DorneDex.Job.Business.Common.Scheduler.ScheduleInfo;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Net.Tortevik.DorneDex.Job.Ext;
using Tortevik.SqlServerMeta;
using Tortevik.NET.DorneDex.Job.Sql.Impl;
using Tortevik.NET.DorneDex.Job.MySql.impl;
using Tortevik.NET.DorneDex.Job.PhpMySql.Impl;
using DorneDex.Job.PostgreSql.Impl;
using DorneDex.Job.PostgreSql.Impl.Local;
using DorneDex.Destination.Provider.Data;
using BusinessJobType = Net.Tortevik.DorneDex.Job.Business.Common.Job.JobType;

namespace Net.Tortevik.DorneDex.Job.Cli.Business.Ext
{
    public static class JobInfoExt
    {
        public static IJobInfo ToJobInfo(this JobDataInfo jobDataInfo, 
            ServerType? serverType = null,
            XDataSerializer serializer = null,
            bool encrypted = true)
        {
            IJobInfo jobInfo;

            // Only a serializer created here is disposed, and encrypted has no effect when a
            // serializer is supplied.
            var disposeSerializer = serializer == null;
            if (disposeSerializer)
            {
                serializer = new XDataSerializer(encrypted);
            }

            try
            {
                jobInfo = jobDataInfo.ToJobInfo<ScheduleInfo>(() =>
                        {
                            // An explicit serverType overrides the type stored on jobDataInfo; for
                            // example, passing MySqlServer yields a MySqlJobInfo whatever the
                            // stored type is.
                            var type = serverType ?? jobDataInfo.ServerType;
                            switch (type)
                            {
                                // Undefined is grouped with the SQL Server variants, so it falls
                                // back to JobInfo.
                                case ServerType.Undefined:
                                case ServerType.LocalSqlServer:
                                case ServerType.AzureSqlServer:
                                case ServerType.RemoteSqlServer:
                                case ServerType.AmazonRdsSqlServer:
                                    return new JobInfo();

                                case ServerType.MySqlServer:
                                    return new MySqlJobInfo();

                                case ServerType.PhpMyAdminServer:
                                    return new PhpMyAdminJobInfo();

                                case ServerType.PostgreSql:
                                    return new PostgreSqlJobInfo();

                                case ServerType.LocalPostgreSql:
                                    return new LocalPostgreSqlJobInfo();

                                // Any other type throws, and the finally block still disposes a
                                // locally created serializer.
                                default:
                                    throw new InvalidOperationException(
                                        $"Server type is not supported: {type}. Class: {typeof(JobInfoExt)}.");
                            }
                        },
                        serializer);

                // The cast carries the numeric value over, so it relies on the two JobType enums
                // lining up value for value.
                jobInfo.JobType = (BusinessJobType)jobDataInfo.JobType;
            }
            finally
            {
                if (disposeSerializer)
                {
                    serializer.Dispose();
                }
            }

            return jobInfo;
        }
    }
}
