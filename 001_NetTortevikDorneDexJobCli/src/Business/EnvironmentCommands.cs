/*
 * Static command-line helpers that answer environment queries: listing SQL Server instances,
 * optionally with their databases and each database's STATUS property, testing a working
 * directory, and changing flags in the agent profile. The SQL listing prints every line to the
 * console. Both the SQL listing and the directory test collect their output lines in a buffer only
 * when a request id is given, and at the end they post that buffer to the job trace channel
 * through WriteToJobTrace. ConfigureClient reads the agent profile from the configuration service,
 * overwrites only the flags passed, and writes the profile back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using Tortevik.NET.DorneDex.Job.Sql.Business;
using Tortevik.NET.DorneDex.Job.Sql.Impl;
using Net.Tortevik.DorneDex.Job.Business;
using Net.Tortevik.DorneDex.Log.Trace;
using Net.Tortevik.DorneDex.Tools;
using Net.Tortevik.DorneDex.Tools.Wcf;
using Net.Tortevik.DorneDex.Defs.Model;
using Net.Tortevik.DorneDex.Defs.Service;

using Net.Tortevik.DorneDex.Context.Context.Process;

namespace Net.Tortevik.DorneDex.Job.Cli.Business
{
    internal static class EnvironmentCommands
    {
        /// <summary>
        /// Expression-bodied, so the logger is fetched from NLog on each access instead of being
        /// held in a field.
        /// </summary>
        private static Logger Log => LogManager.GetCurrentClassLogger();

        // Write all MS SQL servers and databases
        public static void WriteSqlEvironment(string requestId, 
            DatabaseConnectionInfo connectionInfo,
            bool isWriteDbs,
            ICommandProcess commandProcess)
        {
            Log.Debug("{0}. Begin. RequestId: \"{1}\"", nameof(WriteSqlEvironment), requestId);
            // With no request id the buffer stays null, each `?.Add` below is skipped, and
            // WriteToJobTrace returns without posting, so output goes only to the console.
            var bufferedResponseLinesStorage = string.IsNullOrEmpty(requestId)
                ? null
                : new List<string>();

            // An empty server name selects discovery of every server the environment reports. A
            // non-empty name limits the output to that one server.
            if (string.IsNullOrEmpty(connectionInfo.Server))
            {
                // Get everything
                if (isWriteDbs)
                {
                    // Get servers and databases
                    var serversAndDbs = SqlEnvironment.GetAllDatabases(connectionInfo, 
                        new [] { @"STATUS" }, 
                        () => commandProcess.IsClosePending);
                    // Each key is a server name, and its value maps database names to property
                    // sets. Only STATUS was requested, so STATUS is the only property read back
                    // below.
                    foreach (var server in serversAndDbs.Keys)
                    {
                        var serverLine = $@"server={server}";
                        Console.Out.WriteLine(serverLine);
                        bufferedResponseLinesStorage?.Add(serverLine);

                        // Write all databases
                        var dbs = serversAndDbs[server];
                        // A server whose database map is null still gets its `server=` line, but
                        // it gets no database lines.
                        if (dbs != null)
                        {
                            foreach (var dbn in dbs)
                            {
                                var dbLine = $@"database={dbn.Key}";
                                Console.WriteLine(dbLine);
                                bufferedResponseLinesStorage?.Add(dbLine);

                                var status = dbn.Value.Get(@"STATUS");
                                // For a database named Sales whose STATUS value is s, this
                                // produces `database [Sales] properties:STATUS=s`.
                                var statusLine = $@"database [{dbn.Key}] properties:{@"STATUS"}={status}";
                                Console.WriteLine(statusLine);
                                bufferedResponseLinesStorage?.Add(statusLine);
                            }
                        }
                    }
                }
                else
                {
                    // Get servers only
                    var sqlServers = SqlEnvironment.GetSqlServers();
                    foreach (var server in sqlServers)
                    {
                        var serverLine = $@"server={server}";
                        Console.Out.WriteLine(serverLine);
                        bufferedResponseLinesStorage?.Add(serverLine);
                    }
                }
            }
            else
            {
                // Check server -> get specific databases
                if (isWriteDbs)
                {
                    // The query runs before anything is printed, so if it throws, neither the
                    // server line nor any buffered line is written or posted.
                    var dbs = SqlEnvironment.GetDatabases(connectionInfo,
                        new [] { @"STATUS" },
                        () => commandProcess.IsClosePending);

                    var serverLine = $@"server={connectionInfo.Server}";
                    Console.Out.WriteLine(serverLine);
                    bufferedResponseLinesStorage?.Add(serverLine);

                    // Write all databases
                    foreach (var dbn in dbs)
                    {
                        var dbLine = $@"database={dbn.Key}";
                        Console.Out.WriteLine(dbLine);
                        bufferedResponseLinesStorage?.Add(dbLine);

                        var status = dbn.Value.Get(@"STATUS");
                        var statusLine = $@"database [{dbn.Key}] properties:{@"STATUS"}={status}";
                        Console.WriteLine(statusLine);
                        bufferedResponseLinesStorage?.Add(statusLine);
                    }
                }
                else
                {
                    // Check server only
                    var knownServer = SqlEnvironment.GetSqlServers()
                        .FirstOrDefault(x => x.Equals(connectionInfo.Server, StringComparison.InvariantCultureIgnoreCase));
                    // The match ignores case, and the printed name is the spelling the environment
                    // reports rather than the one typed. An unknown server prints nothing, but a
                    // request id still causes an empty line set to be posted.
                    if (!string.IsNullOrEmpty(knownServer))
                    {
                        var serverLine = $@"server={knownServer}";
                        Console.WriteLine(serverLine);
                        bufferedResponseLinesStorage?.Add(serverLine);
                    }
                }
            }

            WriteToJobTrace(requestId, bufferedResponseLinesStorage);
            Log.Debug("{0}. Return.", nameof(WriteSqlEvironment));
        }

        public static void TestWorkingDirectory(string requestId,
            string path)
        {
            Log.Debug("{0}. Begin. Path: \"{1}\"; RequestId: \"{2}\".",
                nameof(TestWorkingDirectory), path, requestId);

            var bufferedResponseLinesStorage = string.IsNullOrEmpty(requestId) ? null : new List<string>();

            try
            {
                TestAgentEnvironment.TestWorkingDir(path);
            }
            catch (Exception e)
            {
                Log.Debug(e, nameof(TestWorkingDirectory));

                // Without a request id there is no requester to receive the error, so the
                // exception is rethrown to the caller.
                if (bufferedResponseLinesStorage == null)
                {
                    throw;
                }

                // With a request id, the exception is turned into a single text line and posted as
                // the response instead of being thrown. The caller then returns normally.
                var errorLine = e.GetFullMessage(128, " > ");
                bufferedResponseLinesStorage.Add(errorLine);
            }

            // On success the buffer is still empty, and that empty line set is posted so the
            // request still gets a response.
            if (bufferedResponseLinesStorage != null)
            {
                Log.Debug("{0}. Posting response. RequestId: \"{1}\"; Lines[0]: \"{2}\".",
                        nameof(TestWorkingDirectory),
                        requestId,
                        bufferedResponseLinesStorage.FirstOrDefault());
                WriteToJobTrace(requestId, bufferedResponseLinesStorage);
            }

            Log.Debug("{0}. Return.", nameof(TestWorkingDirectory));
        }

        private static void WriteToJobTrace(string requestId, IEnumerable<string> lines)
        {
            // This guard makes calls without a request id, or with no buffer, do nothing, which is
            // why callers can pass the buffer unconditionally.
            if (string.IsNullOrEmpty(requestId)
                || lines == null)
            {
                return;
            }

            // Materialising the lines once means the log entry and the post both use the same
            // array.
            var items = lines.ToArray();
            Log.Debug("{0}. Posting lines to DorneDex service... " +
                            "RequestId: \"{1}\"; Lines[0]: \"{2}\"",
                            nameof(WriteToJobTrace),
                            requestId,
                            items.FirstOrDefault());
            // The post goes through a channel factory built for this call, with the same extra
            // arguments that the configuration service calls below use.
            Net.Tortevik.DorneDex.Log.Communication.LocalChannels.CreateJobTraceChannelFactory().UsingA((f) =>
                                                                f.PostData(requestId, items),
                                                            true,
                                                            3,
                                                            1000);
        }

        public static void ConfigureClient(bool? keepLogLocal, bool? isServiceLocal)
        {
            // When neither flag is supplied, the method returns without contacting the
            // configuration service.
            if (keepLogLocal.HasValue || isServiceLocal.HasValue)
            {
                // The profile is read first so that fields this method does not touch are written
                // back unchanged.
                var profile = Net.Tortevik.DorneDex.Defs.Communication.LocalChannels.CreateConfigurationServiceFactory()
                    .UsingF((x) =>
                                        x.GetAgentProfile(),
                                    true,
                                    3,
                                    1000);

                // Each flag is applied only when it has a value, so passing null leaves the stored
                // setting as it is.
                if (keepLogLocal.HasValue)
                {
                    profile.KeepLogLocal = keepLogLocal.Value;
                }

                if (isServiceLocal.HasValue)
                {
                    profile.IsLocal = isServiceLocal.Value;
                }

                // Version is cleared on the profile before it is written back.
                profile.Version = null;

                // The write uses a new factory instance, separate from the one used for the read.
                Net.Tortevik.DorneDex.Defs.Communication.LocalChannels.CreateConfigurationServiceFactory()
                    .UsingA((x) =>
                        x.WriteAgentProfile(profile, false),
                                        true,
                                        3,
                                        1000);
            }
        }
    }
}
