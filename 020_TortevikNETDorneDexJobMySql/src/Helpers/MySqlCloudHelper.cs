/*
 * Classifies a MySQL server as General or Aurora by testing whether the session may switch off
 * binary logging. The connection-info overload opens a temporary connection to the mysql database
 * without opening SSH. It then runs the probe through the handler overload and disposes the
 * connection afterwards.
 */
using System;
using System.Threading;
using NLog;
using Tortevik.NET.DorneDex.Job.MySql.Business;
using Tortevik.NET.DorneDex.Job.MySql.impl.Connection;
using Tortevik.NET.DorneDex.Job.PhpMySql.Handlers.Common.Helper;

namespace Tortevik.NET.DorneDex.Job.MySql.Helpers
{
    internal static class MySqlCloudHelper
    {
        private static Logger Log => LogManager.GetCurrentClassLogger();

        internal static MySqlCloudEnum GetMySqlCloud(MySqlConnectionInfo mySqlConnection, CancellationToken cancellationToken)
        {
            using (var mySqlConnection1 = mySqlConnection.OpenMySqlConnection("mysql", openSshIfNeeded: false))
                return GetMySqlCloud(mySqlConnection1.MySqlCliConnectionHandler, cancellationToken);
        }

        internal static MySqlCloudEnum GetMySqlCloud(MySqlCliConnectionHandler mySqlCliConnectionHandler, CancellationToken cancellationToken)
        {
            // expected that MySql is Community Edition
            try
            {
                // The versioned comment runs on servers 4.1.1 and newer. A privilege refusal
                // reported as ERROR 1227 is read as Aurora, and any other failure is rethrown to
                // the caller.
                mySqlCliConnectionHandler.ExecuteQueryUnformatted("/*!40101 SET SESSION SQL_LOG_BIN=0 */;", cancellationToken);
                return MySqlCloudEnum.General;
            }
            catch (Exception e)
            {
                if (e.Message?.Contains("ERROR 1227") == true)
                {
                    Log.Debug(e, "{0}. Error while checking MySql cloud type. Returns Aurora cloud type.", nameof(GetMySqlCloud));
                    return MySqlCloudEnum.Aurora;
                }

                throw;
            }
        }
    }
}
