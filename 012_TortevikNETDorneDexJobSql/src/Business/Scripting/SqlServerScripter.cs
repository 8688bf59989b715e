using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.SqlServer.Management.Sdk.Sfc;
using Microsoft.SqlServer.Management.Smo;
using Microsoft.SqlServer.Management.Common;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Data.SqlClient;
using NLog;
using Net.Tortevik.DorneDex.Job.Business.CustomException;
using Net.Tortevik.DorneDex.Job.Business.Common.Job;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Net.Tortevik.DorneDex.Job.Business.Interface.Restore;
using Net.Tortevik.DorneDex.Tools.Data;
using Net.Tortevik.DorneDex.Tools.Timeouts;
using Tortevik.NET.DorneDex.Job.Sql.Impl;
using Tortevik.NET.DorneDex.Job.Sql.Impl.Scripting;
using Net.Tortevik.DorneDex.Client.Resources.Data;
using SqlServerVersion = Tortevik.NET.DorneDex.Job.Sql.Impl.Scripting.SqlServerVersion;
using ScriptingBackupOptions = Tortevik.NET.DorneDex.Job.Sql.Impl.Scripting.ScriptingBackupOption;
using JobRunInfo = Net.Tortevik.DorneDex.Job.Business.Common.Job.JobRunInfo;
using JobCancelledException = Net.Tortevik.DorneDex.Job.Core.JobCancelledException;
using Index = Microsoft.SqlServer.Management.Smo.Index;

// ReSharper disable once CheckNamespace
namespace Tortevik.NET.DorneDex.Job.Sql.Business.Scripting
{
    /// <summary>
    /// Stateless static class: every method gets its connection, Scripter, file and run info as
    /// arguments, and the only state shared between the section methods is the Scripter passed down
    /// from ScriptDatabase, whose Options each section replaces and restores.
    /// </summary>
    public static class SqlServerScripter

    {
        /// <summary>
        /// Drives a whole scripting run: builds the connection, resolves the database, and calls
        /// each enabled section against one file. A null options object turns every section on,
        /// because each flag is read as options?.Flag ?? true. If the database is not found,
        /// nothing is written and the old file is left untouched. Any exception is logged and
        /// rethrown after the finally block has unsubscribed the cancel handler and disconnected.
        /// </summary>
        public static void ScriptDatabase(RemoteDatabaseConnectionInfo connectionInfo, string databaseName, string filePath, JobRunInfo runInfo, ScriptingBackupOptions options = null)
        {
            var logger = Log;
            logger.Debug("{0}. ConnectionInfo: \"{1}\"; DatabaseName: \"{2}\"; FilePath: \"{3}\".", nameof(ScriptDatabase), connectionInfo, databaseName, filePath);

            // A null or empty user name picks the constructor without credentials; otherwise a SQL
            // login is used, with a null password passed as an empty string.
            var connection = string.IsNullOrEmpty(connectionInfo.UserName)
                                 ? new ServerConnection(connectionInfo.Server)
                                 : new ServerConnection(connectionInfo.Server, connectionInfo.UserName, connectionInfo.Password ?? string.Empty);
            // Applies the configured timeout to the statements SMO issues over this connection,
            // including the prefetch and scripting queries below.
            connection.StatementTimeout = connectionInfo.Timeout;

            // Subscribed before the try so that the finally block, which unsubscribes, runs on
            // every path out of this method. The handler throws JobCancelledException on whatever
            // thread raises OnCancelled.
            runInfo.OnCancelled += RunInfoOnOnCancelled;
            try
            {
                var server = new Server(connection);
                // The SMO collection indexer yields null for a missing name, which is the only
                // "not found" case handled here.
                var database = server.Databases[databaseName];
                if (database == null)
                {
                    logger.Debug("{0}. Database does not exist. Database: \"{1}\".", nameof(ScriptDatabase), databaseName);
                }
                else
                {
                    // Every later write opens the file in Append mode, so an old file must be
                    // deleted first or a rerun would add the new script after the previous one.
                    var file = new FileInfo(filePath);
                    if (file.Exists)
                    {
                        file.Delete();
                    }

                    logger.Debug("{0}. Scripting database... Urn: \"{1}\".", nameof(ScriptDatabase), database.Urn);

                    // One Scripter serves every section; PrefetchObjects lets it load object
                    // properties in bulk instead of one query per object.
                    var scripter = new Scripter(server)
                                   {
                                       PrefetchObjects = true
                                   };

                    // Throwing from this handler aborts SMO's dependency discovery as soon as the
                    // run has a close code; the exception leaves through the scripter call, is
                    // logged by the catch below and rethrown.
                    scripter.DiscoveryProgress += (sender, args) =>
                                                  {
                                                      if (runInfo.ProcessCloseCode.HasValue)
                                                      {
                                                          throw new JobCancelledException(runInfo.ProcessCloseCode.Value);
                                                      }
                                                  };

                    // Same check during script generation, so a cancel is noticed between objects
                    // while EnumScript results are being enumerated and written.
                    scripter.ScriptingProgress += (sender, args) =>
                                                  {
                                                      if (runInfo.ProcessCloseCode.HasValue)
                                                      {
                                                          throw new JobCancelledException(runInfo.ProcessCloseCode.Value);
                                                      }
                                                  };
                    logger.Debug("{0}. Prefetching database objects... Database: \"{1}\".", nameof(ScriptDatabase), database);
                    runInfo.Logger.LogInfo("Job_PrefetchDatabaseItems", "Database", database.Name);
                    // Loads the database's objects in one pass so the per-section enumerations
                    // that follow read cached data.
                    database.PrefetchObjects();

                    logger.Debug("{0}. Scripting database objects... Database: \"{1}\".", nameof(ScriptDatabase), database);

                    // Each section first writes its "--" marker line, so the marker appears even
                    // when the section finds no objects to script.
                    if (options?.ScriptDatabaseHeader ?? true)
                    {
                        file.Append(new[] { "-- Database definition" });
                        ScriptDatabaseHeader(server, database, file, scripter, runInfo, options);
                    }

                    if (options?.ScriptRolesAndUsers ?? true)
                    {
                        file.Append(new[] { "-- Roles and Users" });
                        ScriptRolesAndUsers(server, database, file, scripter, runInfo, options);
                    }

                    if (options?.ScriptSchemas ?? true)
                    {
                        file.Append(new[] { "-- Schemas" });
                        ScriptSchemas(server, database, file, scripter, runInfo, options);
                    }

                    if (options?.ScriptUserDefinedTypes ?? true)
                    {
                        file.Append(new[] { "-- User Defined Types" });
                        ScriptUserDefinedTypes(server, database, file, scripter, runInfo, options);
                    }

                    if (options?.ScriptAssemblies ?? true)
                    {
                        file.Append(new[] { "-- Assemblies" });
                        ScriptAssemblies(server, database, file, scripter, runInfo, options);
                    }

                    if (options?.ScriptUserDefinedAggregates ?? true)
                    {
                        file.Append(new[] { "-- User Defined Aggregates" });
                        ScriptUserDefinedAggregates(server, database, file, scripter, runInfo, options);
                    }

                    if (options?.ScriptUserDefinedFunctionsAndProcedures ?? true)
                    {
                        file.Append(new[] { "-- User Defined Functions and Procedures (headers)" });
                        // Takes no options: headers are always written with DdlHeaderOnly and
                        // without permissions, whatever ScriptPermissions says.
                        ScriptExecHeaders(server, database, file, scripter, runInfo);
                    }

                    if (options?.ScriptXmlSchemeCollection ?? true)
                    {
                        file.Append(new[] { "-- XML Schema Collections" });
                        ScriptXmlSchema(server, database, file, scripter, runInfo, options);
                    }

                    if (options?.ScriptTabes ?? true)
                    {
                        file.Append(new[] { "-- Tables" });
                        ScriptTables(server, database, file, scripter, runInfo, options);
                    }

                    // Also runs when functions and procedures are on, because inline functions are
                    // scripted in this section. Example: ScriptViews false and
                    // ScriptUserDefinedFunctionsAndProcedures true runs the section with only
                    // inline functions. With null options the left operand is true, so the right
                    // operand, which reads options, is never evaluated.
                    if ((options?.ScriptViews ?? true) || options.ScriptUserDefinedFunctionsAndProcedures)
                    {
                        file.Append(new[] { "-- Viewes and Inline Functions" });
                        ScriptViewesAndInlineFunctions(server, database, file, scripter, runInfo, options);
                    }

                    // Runs after tables and views so the ALTER statements can refer to them; the
                    // CREATE stubs written earlier must exist for these ALTERs to apply, which
                    // ties this step to the headers step above.
                    if (options?.ScriptUserDefinedFunctionsAndProcedures ?? true)
                    {
                        file.Append(new[] { "-- User Defined Functions and Procedures (definitions)" });
                        ScriptExecBodies(server, database, file, scripter, runInfo, options);
                    }

                    // Indexes come after tables, and so after any INSERT statements the table
                    // section wrote when data scripting is on.
                    if (options?.ScriptIndexes ?? true)
                    {
                        file.Append(new[] { "-- Indexes" });
                        ScriptIndexes(server, database, file, scripter, runInfo);
                    }

                    if (options?.ScriptTriggers ?? true)
                    {
                        file.Append(new[] { "-- Triggers" });
                        ScriptTriggers(server, database, file, scripter, runInfo);
                    }

                    if (options?.ScriptFullTextCatalogs ?? true)
                    {
                        file.Append(new[] { "-- Full Text Catalogs" });
                        ScriptFullTextCatalogs(server, database, file, scripter, runInfo, options);
                    }

                    if (options?.ScriptCertificates ?? true)
                    {
                        file.Append(new[] { "-- Certificates" });
                        ScriptCertificates(server, database, file, scripter, runInfo, options);
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs with the method name and rethrows unchanged, so JobCancelledException from
                // the progress handlers still reaches the caller.
                logger.Error(ex, nameof(ScriptDatabase));
                throw;
            }
            finally
            {
                // Detaches the static handler so a later cancel on the same run info no longer
                // throws from here, and repeated calls do not stack handlers.
                runInfo.OnCancelled -= RunInfoOnOnCancelled;
                connection.Disconnect();
            }

            logger.Debug("{0}. Return.", nameof(ScriptDatabase));
        }

        /// <summary>
        /// Cancel handler attached for the duration of ScriptDatabase. When the sender is not an
        /// IJobRunInfo it does nothing.
        /// </summary>
        private static void RunInfoOnOnCancelled(object sender, EventArgs eventArgs)
        {
            var jobRunInfo = sender as IJobRunInfo;
            if (jobRunInfo != null)
            {
                // GetValueOrDefault passes 0 as the close code when none is set.
                throw new JobCancelledException(jobRunInfo.ProcessCloseCode.GetValueOrDefault());
            }
        }

        /// <summary>
        /// Scripts the CREATE DATABASE statement with a scripting-parameters header. The target
        /// engine type and version come from the two Evalute methods below. Unlike the other
        /// sections, runInfo may be null here, as the null-conditional log call shows.
        /// </summary>
        public static void ScriptDatabaseHeader(Server server, Database database, FileInfo file, Scripter scripter, JobRunInfo runInfo, ScriptingBackupOptions scriptOptions)
        {
            var logger = Log;
            logger.Debug("{0}. Server: \"{1}\"; Database: \"{2}\"; FilePath: \"{3}\".", nameof(ScriptDatabaseHeader), server, database, file.FullName);

            // Kept so the finally block can hand the Scripter back with the options it had on
            // entry, whatever happens inside.
            var originalOptions = scripter.Options;
            try
            {
                runInfo?.Logger.LogDebug("Job_ScriptDatabase", "Database", database.Name);

                // Example: with null options the engine type is the server's own and the version
                // is Version160; DriAll follows ScriptRolesAndUsers.
                var monitorOptions = new ScriptingOptions
                                     {
                                         ExtendedProperties = false,
                                         IncludeHeaders = true,
                                         ScriptBatchTerminator = true,
                                         DriAll = scriptOptions?.ScriptRolesAndUsers ?? true,
                                         Permissions = (scriptOptions?.ScriptPermissions ?? true) && (scriptOptions?.ScriptRolesAndUsers ?? true),
                                         IncludeScriptingParametersHeader = true,
                                         TargetDatabaseEngineType = EvaluteEngineType(server, scriptOptions),
                                         TargetServerVersion = EvaluteTargetServerVersion(server, scriptOptions).ToSmo()
                                     };

                // Permissions stay on only when both ScriptPermissions and ScriptRolesAndUsers are
                // on; ScriptPermissions true with ScriptRolesAndUsers false gives no permissions
                // in the header.
                scripter.Options = monitorOptions;

                logger.Debug("{0}. Scripting database...", nameof(ScriptDatabaseHeader));

                // AddEvery puts a GO after every string EnumScript returns, so each generated
                // statement runs as its own batch; strings A and B become A, GO, B, GO.
                var lines = scripter.EnumScript(new SqlSmoObject[] { database })
                              .AddEvery("GO");
                file.Append(lines);
            }
            catch (Exception ex)
            {
                logger.Error(ex, nameof(ScriptDatabaseHeader));
                throw;
            }
            finally
            {
                scripter.Options = originalOptions;
            }

            logger.Debug("{0}. Return.", nameof(ScriptDatabaseHeader));
        }

        /// <summary>
        /// With a default engine type, the version comes straight from the options. With null
        /// options, Azure as the target, or no version set, the result is Version160. Otherwise the
        /// configured version is used.
        /// </summary>
        public static SqlServerVersion EvaluteTargetServerVersion(Server server, ScriptingBackupOptions scriptOptions)
        {
            // Example of the first branch: TargetEngineType left at default and TargetVersion left
            // at default returns that default value, not Version160, because the Version160
            // fallback is only reached when an engine type is set.
            return scriptOptions != null && scriptOptions.TargetEngineType == default
                   ? scriptOptions.TargetVersion
                   : scriptOptions == null || scriptOptions.TargetEngineType == TSqlEngineType.SqlAzureDatabase || scriptOptions.TargetVersion == default
                       ? SqlServerVersion.Version160
                       : scriptOptions.TargetVersion;
        }

        /// <summary>
        /// Maps the option onto SMO's engine type: null options or a default engine type fall back
        /// to the engine the connected server reports.
        /// </summary>
        public static DatabaseEngineType EvaluteEngineType(Server server, ScriptingBackupOptions scriptOptions)
        {
            // Standalone maps to Standalone, and any other non-default value maps to
            // SqlAzureDatabase.
            return scriptOptions == null || scriptOptions.TargetEngineType == default
                   ? server.DatabaseEngineType
                   : scriptOptions.TargetEngineType == TSqlEngineType.Standalone
                       ? DatabaseEngineType.Standalone
                       : DatabaseEngineType.SqlAzureDatabase;
        }

        /// <summary>
        /// Scripts database roles, non-system users and application roles, in that order, each
        /// object with its own GO. IncludeIfNotExists wraps each CREATE in an existence check, so
        /// replaying over a database that already has the principal does not fail on it. Role
        /// memberships and permissions are written with the objects.
        /// </summary>
        public static void ScriptRolesAndUsers(Server server, Database database, FileInfo file, Scripter scripter, JobRunInfo runInfo, ScriptingBackupOptions scriptOptions)
        {
            var logger = Log;
            logger.Debug("{0}. Server: \"{1}\"; Database: \"{2}\"; FilePath: \"{3}\".", nameof(ScriptRolesAndUsers), server, database, file.FullName);

            var originalOptions = scripter.Options;
            try
            {
                runInfo.Logger.LogDebug("Job_ScriptDatabaseItems", "Database", database.Name, "DatabaseItemTypes", string.Format(Strings.Ws_And2, Strings.Db_DatabaseUsers, Strings.Db_DatabaseRoles));

                var monitorOptions = new ScriptingOptions
                                     {
                                         ExtendedProperties = true,
                                         AllowSystemObjects = false,
                                         IncludeHeaders = true,
                                         Permissions = scriptOptions?.ScriptPermissions ?? true,
                                         IncludeDatabaseRoleMemberships = true,
                                         ScriptBatchTerminator = true,
                                         NoCommandTerminator = false,
                                         DriAll = true,
                                         IncludeIfNotExists = true
                                     };
                scripter.Options = monitorOptions;

                // Tracks whether USE has been written in this section, so it appears once, before
                // the first group that has objects.
                var scriptDatabaseContext = false;
                logger.Debug("{0}. Fetching roles...", nameof(ScriptRolesAndUsers));
                // Roles are not filtered by IsSystemObject, unlike users; whatever SMO lists for
                // the database is scripted.
                var roles = database.Roles.OfType<DatabaseRole>()
                                    .ToArray();
                if (roles.Any())
                {
                    logger.Debug("{0}. Scripting database context... Database: \"{1}\".", nameof(ScriptRolesAndUsers), database);
                    file.Append(GetDatabaseContextStatement(database));

                    scriptDatabaseContext = true;

                    foreach (var role in roles)
                    {
                        logger.Debug("{0}. Scripting role... Role: \"{1}\".", nameof(ScriptRolesAndUsers), role);

                        var lines = scripter.EnumScript(new SqlSmoObject[] { role })
                                            .AddEvery("GO");

                        file.Append(lines);
                    }
                }

                logger.Debug("{0}. Fetching users...", nameof(ScriptRolesAndUsers));
                // System users are left out, so only principals created in this database reach the
                // script.
                var users = database.Users.OfType<User>()
                                    .Where(x => !x.IsSystemObject)
                                    .ToArray();
                if (users.Any())
                {
                    if (!scriptDatabaseContext)
                    {
                        logger.Debug("{0}. Scripting database context... Database: \"{1}\".", nameof(ScriptRolesAndUsers), database);
                        file.Append(GetDatabaseContextStatement(database));

                        scriptDatabaseContext = true;
                    }
                    foreach (var user in users)
                    {
                        logger.Debug("{0}. Scripting user... User: \"{1}\".", nameof(ScriptRolesAndUsers), user);

                        var lines = scripter.EnumScript(new SqlSmoObject[] { user })
                                            .AddEvery("GO");

                        file.Append(lines);
                    }
                }

                logger.Debug("{0}. Fetching application roles...", nameof(ScriptRolesAndUsers));
                var applicationRoles = database.ApplicationRoles.OfType<ApplicationRole>()
                                               .ToArray();
                if (applicationRoles.Any())
                {
                    // Last group of the section, so the flag is only read here, not set again.
                    if (!scriptDatabaseContext)
                    {
                        logger.Debug("{0}. Scripting database context... Database: \"{1}\".", nameof(ScriptRolesAndUsers), database);
                        file.Append(GetDatabaseContextStatement(database));
                    }

                    foreach (var applicationRole in applicationRoles)
                    {
                        logger.Debug("{0}. Scripting application role... ApplicationRole: \"{1}\".", nameof(ScriptRolesAndUsers), applicationRole);

                        var lines = scripter.EnumScript(new SqlSmoObject[] { applicationRole })
                                            .AddEvery("GO");

                        file.Append(lines);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, nameof(ScriptRolesAndUsers));
                throw;
            }
            finally
            {
                scripter.Options = originalOptions;
            }

            logger.Debug("{0}. Return.", nameof(ScriptRolesAndUsers));
        }

        /// <summary>
        /// Scripts non-system schemas with schema-qualified names and an existence check around
        /// each CREATE. The section writes nothing, not even USE, when there are no such schemas.
        /// </summary>
        private static void ScriptSchemas(Server server, Database database, FileInfo file, Scripter scripter, JobRunInfo runInfo, ScriptingBackupOptions scriptOptions)
        {
            var logger = Log;
            logger.Debug("{0}. Server: \"{1}\"; Database: \"{2}\"; FilePath: \"{3}\".", nameof(ScriptSchemas), server, database, file.FullName);

            var originalOptions = scripter.Options;
            try
            {
                runInfo.Logger.LogDebug("Job_ScriptDatabaseItems", "Database", database.Name, "DatabaseItemTypes", Strings.Db_DatbaseSchemas);

                // IncludeIfNotExists lets the script replay over a database where some of these
                // schemas already exist.
                var monitorOptions = new ScriptingOptions
                                     {
                                         ScriptSchema = true,
                                         SchemaQualify = true,
                                         Permissions = scriptOptions?.ScriptPermissions ?? true,
                                         ExtendedProperties = true,
                                         IncludeHeaders = true,
                                         ScriptBatchTerminator = true,
                                         NoCommandTerminator = false,
                                         IncludeIfNotExists = true
                                     };
                scripter.Options = monitorOptions;

                logger.Debug("{0}. Fetching schemas...", nameof(ScriptSchemas));
                var schemas = database.Schemas.OfType<Schema>()
                                      .Where(x => !x.IsSystemObject)
                                      .ToArray();
                if (schemas.Any())
                {
                    logger.Debug("{0}. Scripting database context... Database: \"{1}\".", nameof(ScriptSchemas), database);
                    file.Append(GetDatabaseContextStatement(database));

                    foreach (var schema in schemas)
                    {
                        logger.Debug("{0}. Scripting schema... Schema: \"{1}\".", nameof(ScriptSchemas), schema);

                        var lines = scripter.EnumScript(new SqlSmoObject[] { schema })
                                            .AddEvery("GO");
                        file.Append(lines);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, nameof(ScriptSchemas));
                throw;
            }
            finally
            {
                scripter.Options = originalOptions;
            }

            logger.Debug("{0}. Return.", nameof(ScriptSchemas));
        }

        /// <summary>
        /// Scripts three groups in order: CLR user-defined types, alias data types, then table
        /// types, with one USE before the first non-empty group. None of the three groups is
        /// filtered by IsSystemObject.
        /// </summary>
        private static void ScriptUserDefinedTypes(Server server, Database database, FileInfo file, Scripter scripter, JobRunInfo runInfo, ScriptingBackupOptions scriptOptions)
        {
            var logger = Log;
            logger.Debug("{0}. Server: \"{1}\"; Database: \"{2}\"; FilePath: \"{3}\".", nameof(ScriptUserDefinedTypes), server, database, file.FullName);

            var originalOptions = scripter.Options;
            try
            {
                runInfo.Logger.LogDebug("Job_ScriptDatabaseItems", "Database", database.Name, "DatabaseItemTypes", Strings.Db_DatabaseUserTypes);

                var monitorOptions = new ScriptingOptions
                                     {
                                         ExtendedProperties = true,
                                         IncludeHeaders = true,
                                         FullTextCatalogs = true,
                                         Permissions = scriptOptions?.ScriptPermissions ?? true,
                                         IncludeFullTextCatalogRootPath = true,
                                         ScriptBatchTerminator = true,
                                         NoCommandTerminator = false,
                                         DriAll = true,
                                         IncludeIfNotExists = true
                                     };
                scripter.Options = monitorOptions;

                // Shared across the three groups; the last group reads it without setting it.
                var scriptDatabaseContext = false;
                logger.Debug("{0}. Fetching user defined types...", nameof(ScriptUserDefinedTypes));
                var types = database.UserDefinedTypes.OfType<UserDefinedType>()
                                    .ToArray();
                if (types.Any())
                {
                    logger.Debug("{0}. Scripting database context... Database: \"{1}\".", nameof(ScriptUserDefinedTypes), database);
                    file.Append(GetDatabaseContextStatement(database));
                    scriptDatabaseContext = true;

                    foreach (var type in types)
                    {
                        logger.Debug("{0}. Scripting user defined type... Type: \"{1}\".", nameof(ScriptUserDefinedTypes), type);

                        var lines = scripter.EnumScript(new SqlSmoObject[] { type })
                                            .AddEvery("GO");
                        file.Append(lines);
                    }
                }


                logger.Debug("{0}. Fetching user defined data types...", nameof(ScriptUserDefinedTypes));
                // Alias data types come after CLR types, and both come before tables, which can
                // use them as column types.
                var dataTypes = database.UserDefinedDataTypes.OfType<UserDefinedDataType>()
                                        .ToArray();
                if (dataTypes.Any())
                {
                    if (!scriptDatabaseContext)
                    {
                        logger.Debug("{0}. Scripting database context... Database: \"{1}\".", nameof(ScriptUserDefinedTypes), database);
                        file.Append(GetDatabaseContextStatement(database));
                        scriptDatabaseContext = true;
                    }
                    foreach (var dataType in dataTypes)
                    {
                        logger.Debug("{0}. Scripting user defined data type... Type: \"{1}\".", nameof(ScriptUserDefinedTypes), dataType);

                        var lines = scripter.EnumScript(new SqlSmoObject[] { dataType })
                                            .AddEvery("GO");
                        file.Append(lines);
                    }
                }

                logger.Debug("{0}. Fetching user defined table types...", nameof(ScriptUserDefinedTypes));
                // Table types are scripted last in this section; ScriptExecHeaders runs later, so
                // procedures and functions declared with these types find them.
                var tableTypes = database.UserDefinedTableTypes.OfType<UserDefinedTableType>()
                                         .ToArray();
                if (tableTypes.Any())
                {
                    if (!scriptDatabaseContext)
                    {
                        logger.Debug("{0}. Scripting database context... Database: \"{1}\".", nameof(ScriptUserDefinedTypes), database);
                        file.Append(GetDatabaseContextStatement(database));
                    }
                    foreach (var tableType in tableTypes)
                    {
                        logger.Debug("{0}. Scripting user defined table type... Type: \"{1}\".", nameof(ScriptUserDefinedTypes), tableType);

                        var lines = scripter.EnumScript(new SqlSmoObject[] { tableType })
                                            .AddEvery("GO");
                        file.Append(lines);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, nameof(ScriptUserDefinedTypes));
                throw;
            }
            finally
            {
                scripter.Options = originalOptions;
            }

            logger.Debug("{0}. Return.", nameof(ScriptUserDefinedTypes));
        }

        /// <summary>
        /// Scripts non-system CLR assemblies; they precede aggregates and functions, which can be
        /// bound to them.
        /// </summary>
        private static void ScriptAssemblies(Server server, Database database, FileInfo file, Scripter scripter, JobRunInfo runInfo, ScriptingBackupOptions scriptOptions)
        {
            var logger = Log;
            logger.Debug("{0}. Server: \"{1}\"; Database: \"{2}\"; FilePath: \"{3}\".", nameof(ScriptAssemblies), server, database, file.FullName);

            var originalOptions = scripter.Options;
            try
            {
                runInfo.Logger.LogDebug("Job_ScriptDatabaseItems", "Database", database.Name, "DatabaseItemTypes", Strings.Db_DatabaseAssemblies);

                var monitorOptions = new ScriptingOptions
                                     {
                                         ScriptBatchTerminator = true,
                                         NoCommandTerminator = false,
                                         Permissions = scriptOptions?.ScriptPermissions ?? true
                                     };
                scripter.Options = monitorOptions;

                logger.Debug("{0}. Fetching assemblies...", nameof(ScriptAssemblies));
                // System assemblies are skipped, so only assemblies loaded into this database are
                // written.
                var assemblies = database.Assemblies.OfType<SqlAssembly>()
                                         .Where(x => !x.IsSystemObject)
                                         .ToArray();
                if (assemblies.Any())
                {
                    logger.Debug("{0}. Scripting database context... Database: \"{1}\".", nameof(ScriptAssemblies), database);
                    file.Append(GetDatabaseContextStatement(database));

                    foreach (var assembly in assemblies)
                    {
                        logger.Debug("{0}. Scripting assembly... Assembly: \"{1}\".", nameof(ScriptAssemblies), assembly);

                        var lines = scripter.EnumScript(new SqlSmoObject[] { assembly })
                                            .AddEvery("GO");
                        file.Append(lines);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, nameof(ScriptAssemblies));
                throw;
            }
            finally
            {
                scripter.Options = originalOptions;
            }

            logger.Debug("{0}. Return.", nameof(ScriptAssemblies));
        }

        /// <summary>
        /// Scripts user-defined aggregates after assemblies, with permissions when enabled. The
        /// collection is taken as SMO returns it, without a system-object filter.
        /// </summary>
        private static void ScriptUserDefinedAggregates(Server server, Database database, FileInfo file, Scripter scripter, JobRunInfo runInfo, ScriptingBackupOptions scriptOptions)
        {
            var logger = Log;
            logger.Debug("{0}. Server: \"{1}\"; Database: \"{2}\"; FilePath: \"{3}\".", nameof(ScriptUserDefinedAggregates), server, database, file.FullName);

            var originalOptions = scripter.Options;
            try
            {
                runInfo.Logger.LogDebug("Job_ScriptDatabaseItems", "Database", database.Name, "DatabaseItemTypes", Strings.Db_DatabaseAggregates);

                var monitorOptions = new ScriptingOptions
                                     {
                                         ScriptBatchTerminator = true,
                                         NoCommandTerminator = false,
                                         Permissions = scriptOptions?.ScriptPermissions ?? true
                                     };
                scripter.Options = monitorOptions;

                logger.Debug("{0}. Fetching user defined aggregates...", nameof(ScriptUserDefinedAggregates));
                var aggregates = database.UserDefinedAggregates.OfType<UserDefinedAggregate>()
                                         .ToArray();
                if (aggregates.Any())
                {
                    logger.Debug("{0}. Scripting database context... Database: \"{1}\".", nameof(ScriptUserDefinedAggregates), database);
                    file.Append(GetDatabaseContextStatement(database));

                    foreach (var aggregate in aggregates)
                    {
                        logger.Debug("{0}. Scripting user defined aggregate... Aggregate: \"{1}\".", nameof(ScriptUserDefinedAggregates), aggregate);

                        var lines = scripter.EnumScript(new SqlSmoObject[] { aggregate })
                                            .AddEvery("GO");
                        file.Append(lines);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, nameof(ScriptUserDefinedAggregates));
                throw;
            }
            finally
            {
                scripter.Options = originalOptions;
            }

            logger.Debug("{0}. Return.", nameof(ScriptUserDefinedAggregates));
        }

        /// <summary>
        /// Writes compilable stubs for non-inline functions and non-system procedures, so that
        /// views and inline functions scripted next can reference them before their real bodies
        /// exist. DdlHeaderOnly makes SMO emit only each object's header; scalar and table
        /// functions get a placeholder body appended, procedures only a GO after each string.
        /// </summary>
        private static void ScriptExecHeaders(Server server, Database database, FileInfo file, Scripter scripter, JobRunInfo runInfo)
        {
            var logger = Log;
            logger.Debug("{0}. Server: \"{1}\"; Database: \"{2}\"; FilePath: \"{3}\".", nameof(ScriptExecHeaders), server, database, file.FullName);

            var originalOptions = scripter.Options;
            try
            {
                runInfo.Logger.LogDebug("Job_ScriptDatabaseItems", "Database", database.Name,
                                        "DatabaseItemTypes", string.Format(Strings.Db_DatabaseItemDefinitions1, string.Format(Strings.Ws_And2, Strings.Db_DatabaseFunctions, Strings.Db_DatabaseProcedures)));

                var monitorOptions = new ScriptingOptions
                                     {
                                         ScriptBatchTerminator = true,
                                         NoCommandTerminator = false,
                                         DdlHeaderOnly = true
                                     };
                scripter.Options = monitorOptions;

                var scriptDatabaseContext = false;
                // Split separator: EnumScript strings can span several lines, and the CREATE regex
                // is anchored at line starts.
                var nl = new[] { Environment.NewLine };
                // Scalar placeholder: the stub returns NULL, enough for the header's RETURNS
                // clause to compile until ScriptExecBodies replaces it.
                var udfScalarBody = "BEGIN" + Environment.NewLine
                                            + "RETURN NULL;" + Environment.NewLine
                                            + "END" + Environment.NewLine
                                            + "GO";
                logger.Debug("{0}. Fetching user defined functions...", nameof(ScriptExecHeaders));
                var udfs = database.UserDefinedFunctions.OfType<UserDefinedFunction>()
                                   .Where(x => !x.IsSystemObject && (x.FunctionType != UserDefinedFunctionType.Inline))
                                   .ToArray();
                // Each returned string is followed by the placeholder body when any line in it
                // starts with CREATE FUNCTION or CREATE OR ALTER FUNCTION. Otherwise it is
                // followed by GO, so header SET statements get no body and end their own batch.
                var udfScalar = (Func<string, string>)(line =>
                                                       {
                                                           var substrings = line.Split(nl, StringSplitOptions.RemoveEmptyEntries);
                                                           var cond = substrings.Any(x => Regex.IsMatch(x, @"^CREATE\s+(OR\s+ALTER\s+)?FUNCTION\b", RegexOptions.IgnoreCase));

                                                           return cond ? udfScalarBody
                                                               : "GO";
                                                       });
                // Table placeholder: a bare RETURN, matching a function that declares its result
                // table in the header.
                var udfTableBody = "BEGIN" + Environment.NewLine
                                           + "RETURN;" + Environment.NewLine
                                           + "END" + Environment.NewLine
                                           + "GO";
                // Same test as udfScalar; only the appended body differs. Example: a string with
                // the line "create or alter function dbo.f(...)" is followed by udfTableBody,
                // while "SET QUOTED_IDENTIFIER ON" is followed by GO.
                var udfTable = (Func<string, string>)(line =>
                                                      {
                                                          var substrings = line.Split(nl, StringSplitOptions.RemoveEmptyEntries);
                                                          var cond = substrings.Any(x => Regex.IsMatch(x, @"^CREATE\s+(OR\s+ALTER\s+)?FUNCTION\b", RegexOptions.IgnoreCase));

                                                          return cond ? udfTableBody
                                                              : "GO";
                                                      });

                if (udfs.Any())
                {
                    logger.Debug("{0}. Scripting database context... Database: \"{1}\".", nameof(ScriptExecHeaders), database);
                    file.Append(GetDatabaseContextStatement(database));
                    scriptDatabaseContext = true;

                    foreach (var udf in udfs)
                    {
                        logger.Debug("{0}. Scripting user defined function... Function: \"{1}\"; FunctionType: \"{2}\".", nameof(ScriptExecHeaders), udf, udf.FunctionType);

                        // Enumerated lazily; the appended body for each string is computed from
                        // that string before it is yielded.
                        var lines = scripter.EnumScript(new SqlSmoObject[] { udf });

                        // Only Scalar and Table types write anything; for any other FunctionType
                        // the script is dropped and nothing is appended for that function.
                        switch (udf.FunctionType)
                        {
                            case UserDefinedFunctionType.Scalar:
                                file.Append(lines.AddEvery(udfScalar));
                                break;
                            case UserDefinedFunctionType.Table:
                                file.Append(lines.AddEvery(udfTable));
                                break;
                        }
                    }
                }

                logger.Debug("{0}. Fetching stored procedures...", nameof(ScriptExecHeaders));
                // Procedures get a plain GO after each string, with no placeholder body.
                var storedProcedures = database.StoredProcedures.OfType<StoredProcedure>()
                                      .Where(x => !x.IsSystemObject)
                                      .ToArray();
                if (storedProcedures.Any())
                {
                    if (!scriptDatabaseContext)
                    {
                        logger.Debug("{0}. Scripting database context... Database: \"{1}\".", nameof(ScriptExecHeaders), database);
                        file.Append(GetDatabaseContextStatement(database));
                    }
                    foreach (var storedProcedure in storedProcedures)
                    {
                        logger.Debug("{0}. Scripting stored procedure... Procedure: \"{1}\".", nameof(ScriptExecHeaders), storedProcedure);

                        var lines = scripter.EnumScript(new SqlSmoObject[] { storedProcedure })
                                            .AddEvery("GO");
                        file.Append(lines);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, nameof(ScriptExecHeaders));
                throw;
            }
            finally
            {
                scripter.Options = originalOptions;
            }

            logger.Debug("{0}. Return.", nameof(ScriptExecHeaders));
        }

        /// <summary>
        /// Scripts views and inline functions together so SMO's dependency walk can order them
        /// against each other, for example a view reading an inline function written before the
        /// view. Each kind is included only when its flag is on; the Where clauses stay lazy until
        /// the ToArray that builds the combined list.
        /// </summary>
        private static void ScriptViewesAndInlineFunctions(Server server, Database database, FileInfo file, Scripter scripter, JobRunInfo runInfo, ScriptingBackupOptions scriptOptions)
        {
            var logger = Log;
            logger.Debug("{0}. Server: \"{1}\"; Database: \"{2}\"; FilePath: \"{3}\".", nameof(ScriptViewesAndInlineFunctions), server, database, file.FullName);

            var originalOptions = scripter.Options;
            try
            {
                runInfo.Logger.LogDebug("Job_ScriptDatabaseItems", "Database", database.Name,
                                        "DatabaseItemTypes", string.Format(Strings.Ws_And2, Strings.Db_DatabaseViews, Strings.Db_DatabaseInlineFunctions));

                var monitorOptions = new ScriptingOptions
                                     {
                                         Permissions = scriptOptions?.ScriptPermissions ?? true,
                                         ScriptBatchTerminator = true,
                                         NoCommandTerminator = false
                                     };
                scripter.Options = monitorOptions;

                // An empty array stands for a disabled kind so the concatenation below needs no
                // special case.
                IEnumerable<View> views;
                if (scriptOptions?.ScriptViews ?? true)
                {
                    logger.Debug("{0}. Fetching viewes...", nameof(ScriptViewesAndInlineFunctions));
                    views = database.Views.OfType<View>()
                                    .Where(x => !x.IsSystemObject);
                }
                else
                {
                    views = new View[0];
                }

                IEnumerable<UserDefinedFunction> iufs;
                if (scriptOptions?.ScriptUserDefinedFunctionsAndProcedures ?? true)
                {
                    logger.Debug("{0}. Fetching inline functions...", nameof(ScriptViewesAndInlineFunctions));
                    iufs = database.UserDefinedFunctions.OfType<UserDefinedFunction>()
                                   .Where(x => x.FunctionType == UserDefinedFunctionType.Inline
                                               && !x.IsSystemObject);
                }
                else
                {
                    iufs = new UserDefinedFunction[0];
                }

                // The combined array is both the input to dependency discovery and the set of URNs
                // allowed to be scripted.
                var items = views.Cast<SqlSmoObject>()
                                 .Concat(iufs)
                                 .ToArray();
                if (items.Any())
                {
                    logger.Debug("{0}. Scripting database context... Database: \"{1}\".", nameof(ScriptViewesAndInlineFunctions), database);
                    file.Append(GetDatabaseContextStatement(database));
                    // The walk also returns objects outside this set, such as tables and schemas
                    // scripted in other sections; the predicate keeps only URNs whose string
                    // equals that of an item in the list.
                    ScriptWithDependencies(scripter, items, file,
                                           x => items.Any(x1 => x1.Urn.Value == x.Value));
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, nameof(ScriptViewesAndInlineFunctions));
                throw;
            }
            finally
            {
                scripter.Options = originalOptions;
            }

            logger.Debug("{0}. Return.", nameof(ScriptViewesAndInlineFunctions));
        }

        /// <summary>
        /// Scripts a set of objects in the order SMO's dependency walk produces, one EnumScript
        /// call per URN, each string followed by GO. An empty array skips discovery entirely and
        /// writes nothing.
        /// </summary>
        private static void ScriptWithDependencies(Scripter scripter, SqlSmoObject[] smoObjects, FileInfo file, Func<Urn, bool> allowScript)
        {
            var logger = Log;
            logger.Debug(nameof(ScriptWithDependencies));

            if (smoObjects.Length != 0)
            {
                try
                {
                    logger.Debug("{0}. Discovering dependencies... ", nameof(ScriptWithDependencies));
                    // Discovery raises DiscoveryProgress, so the cancel handler attached in
                    // ScriptDatabase can stop it here.
                    var dependencies = scripter.DiscoverDependencies(smoObjects, DependencyType.Children);

                    logger.Debug("{0}. Walk dependencies... ", nameof(ScriptWithDependencies));
                    // Filtering by allowScript happens after the walk, so skipped objects still
                    // shape the order of the ones kept.
                    var urns = scripter.WalkDependencies(dependencies)
                                       .Select(x => x.Urn)
                                       .Where(allowScript);

                    foreach (var urn in urns)
                    {
                        logger.Debug("{0}. Scripting object... Urn: \"{1}\".", nameof(ScriptWithDependencies), urn);

                        // Scripting by URN lets the walk's results be used directly without
                        // resolving them back to SMO objects.
                        var lines = scripter.EnumScript(new[] { urn })
                                            .AddEvery("GO");
                        file.Append(lines);
                    }
                }
                catch (Exception ex)
                {
                    logger.Error(ex, nameof(ScriptWithDependencies));
                    throw;
                }
            }

            logger.Debug("{0}. Return.", nameof(ScriptWithDependencies));
        }

        /// <summary>
        /// Bodies are applied by rewriting CREATE to ALTER over the stubs from ScriptExecHeaders.
        /// The first CREATE FUNCTION or CREATE PROCEDURE (or its short form CREATE PROC) is
        /// matched, in any case.
        /// </summary>
        private static void ScriptExecBodies(Server server, Database database, FileInfo file, Scripter scripter, JobRunInfo runInfo, ScriptingBackupOptions scriptOptions)
        {
            var logger = Log;
            logger.Debug("{0}. Server: \"{1}\"; Database: \"{2}\"; FilePath: \"{3}\".", nameof(ScriptExecBodies), server, database, file.FullName);

            var originalOptions = scripter.Options;
            try
            {
                runInfo.Logger.LogDebug("Job_ScriptDatabaseItems", "Database", database.Name,
                                        "DatabaseItemTypes", string.Format(Strings.Ws_And2, Strings.Db_DatabaseFunctions, Strings.Db_DatabaseProcedures));

                var monitorOptions = new ScriptingOptions
                                     {
                                         ScriptBatchTerminator = true,
                                         NoCommandTerminator = false,
                                         Permissions = scriptOptions?.ScriptPermissions ?? true
                                     };
                scripter.Options = monitorOptions;

                var scriptDatabaseContext = false;
                logger.Debug("{0}. Fetching user defined functions...", nameof(ScriptExecBodies));
                // Same filter as ScriptExecHeaders, so every function that got a stub gets exactly
                // one ALTER here. The replacement is limited to the first match in each string;
                // "create   function dbo.f" becomes "ALTER FUNCTION dbo.f".
                var udfs = database.UserDefinedFunctions.OfType<UserDefinedFunction>()
                                   .Where(x => !x.IsSystemObject && (x.FunctionType != UserDefinedFunctionType.Inline))
                                   .ToArray();
                if (udfs.Any())
                {
                    logger.Debug("{0}. Scripting database context... Database: \"{1}\".", nameof(ScriptExecBodies), database);
                    file.Append(GetDatabaseContextStatement(database));
                    scriptDatabaseContext = true;

                    foreach (var udf in udfs)
                    {
                        logger.Debug("{0}. Scripting user defined function... Function: \"{1}\".", nameof(ScriptExecBodies), udf);

                        // A GO is added after every statement, so each ALTER starts its own
                        // batch.
                        var lines = scripter.EnumScript(new SqlSmoObject[] { udf })
                                            .Select((s, i) => new Regex(@"\bCREATE\s+FUNCTION\b", RegexOptions.IgnoreCase).Replace(s, "ALTER FUNCTION", 1))
                                            .AddEvery("GO");
                        file.Append(lines);
                    }
                }

                logger.Debug("{0}. Fetching stored procedures...", nameof(ScriptExecBodies));
                var storedProcedures = database.StoredProcedures.OfType<StoredProcedure>()
                                               .Where(x => !x.IsSystemObject)
                                               .ToArray();
                if (storedProcedures.Any())
                {
                    if (!scriptDatabaseContext)
                    {
                        logger.Debug("{0}. Scripting database context... Database: \"{1}\".", nameof(ScriptExecBodies), database);
                        file.Append(GetDatabaseContextStatement(database));
                    }
                    foreach (var storedProcedure in storedProcedures)
                    {
                        logger.Debug("{0}. Scripting stored procedure... Procedure: \"{1}\".", nameof(ScriptExecBodies), storedProcedure);

                        var lines = scripter.EnumScript(new SqlSmoObject[] { storedProcedure });
                        // PROC(EDURE)? consumes the whole keyword, so "CREATE PROC dbo.p" and
                        // "CREATE PROCEDURE dbo.p" both become "ALTER PROCEDURE dbo.p" with no
                        // leftover text.
                        lines = lines.Select((s, i) => new Regex(@"\bCREATE\s+PROC(EDURE)?\b", RegexOptions.IgnoreCase).Replace(s, "ALTER PROCEDURE", 1));
                        file.Append(lines.AddEvery("GO"));
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, nameof(ScriptExecBodies));
                throw;
            }
            finally
            {
                scripter.Options = originalOptions;
            }

            logger.Debug("{0}. Return.", nameof(ScriptExecBodies));
        }

        /// <summary>
        /// Scripts every XML schema collection the database lists, each followed by GO. It sets no
        /// options of its own, so it uses whatever Options the Scripter holds on entry, which the
        /// previous section restored. It writes no USE statement of its own.
        /// </summary>
        private static void ScriptXmlSchema(Server server, Database database, FileInfo file, Scripter scripter, JobRunInfo runInfo, ScriptingBackupOptions scriptOptions)
        {
            var logger = Log;
            logger.Debug(nameof(ScriptXmlSchema));

            try
            {
                // The collection is iterated directly, without a system-object filter.
                foreach (XmlSchemaCollection xml in database.XmlSchemaCollections)
                {
                    logger.Debug("{0}. Scripting object... XmlSchemaCollection: \"{1}\".", nameof(ScriptWithDependencies), xml.Name);

                    var lines = scripter.EnumScript(new SqlSmoObject[] { xml })
                                        .AddEvery("GO");
                    file.Append(lines);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, nameof(ScriptWithDependencies));
                throw;
            }

            logger.Debug("{0}. Return.", nameof(ScriptWithDependencies));
        }

        /// <summary>
        /// Scripts non-system tables in two passes. The first writes each table with its primary
        /// key, unique keys, checks, defaults and indexes but no foreign keys, plus INSERT data
        /// when ScriptData is on. The second pass enables only foreign keys among the DRI options,
        /// so every referenced table already exists when a key is created, whatever order the
        /// tables come in.
        /// </summary>
        private static void ScriptTables(Server server, Database database, FileInfo file, Scripter scripter, JobRunInfo runInfo, ScriptingBackupOptions scriptOptions)
        {
            var logger = Log;
            logger.Debug("{0}. Server: \"{1}\"; Database: \"{2}\"; FilePath: \"{3}\".", nameof(ScriptTables), server, database, file.FullName);

            var originalOptions = scripter.Options;
            try
            {
                runInfo.Logger.LogDebug("Job_ScriptDatabaseItems", "Database", database.Name, "DatabaseItemTypes", Strings.Db_DatabaseTables);

                // ScriptData defaults to true, so with null options the script carries table rows
                // as well as definitions.
                var monitorOptions = new ScriptingOptions
                                     {
                                         DriAllConstraints = false,
                                         DriPrimaryKey = true,
                                         DriForeignKeys = false,
                                         DriChecks = true,
                                         DriClustered = true,
                                         DriDefaults = true,
                                         DriNonClustered = true,
                                         DriUniqueKeys = true,
                                         DriWithNoCheck = false,

                                         ScriptData = scriptOptions?.ScriptData ?? true,
                                         IncludeHeaders = false,
                                         ScriptBatchTerminator = true,
                                         NoCommandTerminator = false,
                                         Permissions = scriptOptions?.ScriptPermissions ?? true,
                                         ScriptSchema = true,
                                         SchemaQualify = true,
                                         ExtendedProperties = true,
                                         Default = true
                                     };
                // Set once before the first pass; the second pass replaces it, and the finally
                // block restores the entry options after both.
                scripter.Options = monitorOptions;

                logger.Debug("{0}. Fetching tables...", nameof(ScriptTables));
                // Materialized once so both passes walk the same tables in the same order.
                var tables = database.Tables.OfType<Table>()
                                     .Where(x => !x.IsSystemObject)
                                     .ToArray();
                if (tables.Any())
                {
                    logger.Debug("{0}. Scripting database context... Database: \"{1}\".", nameof(ScriptTables), database);
                    file.Append(GetDatabaseContextStatement(database));

                    foreach (var table in tables)
                    {
                        logger.Debug("{0}. Scripting table... Table: \"{1}\".", nameof(ScriptTables), table);

                        var lines = scripter.EnumScript(new SqlSmoObject[] { table })
                                            .AddEvery("GO");
                        file.Append(lines);
                    }

                    // Marker written inside the section, between the two passes, and only when
                    // there are tables.
                    file.Append(new[] { "-- Table foreign keys" });

                    // Foreign keys get schema-qualified references, so a key pointing into another
                    // schema resolves on replay.
                    monitorOptions = new ScriptingOptions
                                     {
                                         DriAllConstraints = false,

                                         DriPrimaryKey = false,

                                         DriForeignKeys = true,

                                         DriChecks = false,

                                         DriClustered = false,

                                         DriDefaults = false,

                                         DriNonClustered = false,

                                         DriUniqueKeys = false,

                                         DriWithNoCheck = false,

                                         ScriptData = false,
                                         IncludeHeaders = false,
                                         ScriptBatchTerminator = true,
                                         NoCommandTerminator = false,
                                         Permissions = false,
                                         ScriptSchema = true,
                                         SchemaQualify = true,
                                         ExtendedProperties = false,
                                         Default = false,
                                         SchemaQualifyForeignKeysReferences = true
                                     };
                    scripter.Options = monitorOptions;

                    // Second pass over the same array; only the options differ from the first.
                    foreach (var table in tables)
                    {
                        logger.Debug("{0}. Scripting constraints of table... Table: \"{1}\".", nameof(ScriptTables), table);

                        var lines = scripter.EnumScript(new SqlSmoObject[] { table })
                                            .AddEvery("GO");
                        file.Append(lines);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, nameof(ScriptTables));
                throw;
            }
            finally
            {
                scripter.Options = originalOptions;
            }

            logger.Debug("{0}. Return.", nameof(ScriptTables));
        }

        /// <summary>
        /// Primary and unique keys are skipped because table scripting already created them.
        /// PrimaryObject is false, so only the indexes are emitted, not their tables.
        /// </summary>
        private static void ScriptIndexes(Server server, Database database, FileInfo file, Scripter scripter, JobRunInfo runInfo)
        {
            var logger = Log;
            logger.Debug("{0}. Server: \"{1}\"; Database: \"{2}\"; FilePath: \"{3}\".", nameof(ScriptIndexes), server, database, file.FullName);

            var originalOptions = scripter.Options;
            try
            {
                runInfo.Logger.LogDebug("Job_ScriptDatabaseItems", "Database", database.Name, "DatabaseItemTypes", Strings.Db_DatabaseIndexes);

                // Indexes, clustered indexes, DRI indexes and full-text indexes are all enabled,
                // so every remaining index kind is emitted here.
                var monitorOptions = new ScriptingOptions
                                     {
                                         ScriptBatchTerminator = true,
                                         NoCommandTerminator = false,
                                         Indexes = true,
                                         ClusteredIndexes = true,
                                         DriIndexes = true,
                                         FullTextIndexes = true,
                                         PrimaryObject = false
                                     };
                scripter.Options = monitorOptions;

                var scriptDatabaseContext = false;
                logger.Debug("{0}. Fetching tables...", nameof(ScriptIndexes));
                // Tables are walked lazily from the collection; only those with at least one
                // remaining index write anything.
                foreach (var table in database.Tables.OfType<Table>()
                                              .Where(x => !x.IsSystemObject))
                {
                    logger.Debug("{0}. Fetching indexes... Table: \"{1}\".", nameof(ScriptIndexes), table);
                    var indexes = table.Indexes.OfType<Index>()
                                       .Where(x => x.IndexKeyType != IndexKeyType.DriPrimaryKey && x.IndexKeyType != IndexKeyType.DriUniqueKey)
                                       .ToArray();
                    if (indexes.Any())
                    {
                        // USE is written once, before the first index found in any table, and
                        // never when no table has one.
                        if (!scriptDatabaseContext)
                        {
                            logger.Debug("{0}. Scripting database context... Database: \"{1}\".", nameof(ScriptIndexes), database);
                            file.Append(GetDatabaseContextStatement(database));
                            scriptDatabaseContext = true;
                        }
                        foreach (var index in indexes)
                        {
                            logger.Debug("{0}. Scripting index... Index: \"{1}\".", nameof(ScriptIndexes), index);

                            var lines = scripter.EnumScript(new SqlSmoObject[] { index })
                                                .AddEvery("GO");
                            file.Append(lines);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, nameof(ScriptIndexes));
                throw;
            }
            finally
            {
                scripter.Options = originalOptions;
            }

            logger.Debug("{0}. Return.", nameof(ScriptIndexes));
        }

        /// <summary>
        /// Scripts DML triggers on tables, then on views, then database-level DDL triggers, all
        /// non-system, with a single USE before the first trigger written. Triggers come after
        /// tables and views so their parent objects exist on replay.
        /// </summary>
        private static void ScriptTriggers(Server server, Database database, FileInfo file, Scripter scripter, JobRunInfo runInfo)
        {
            var logger = Log;
            logger.Debug("{0}. Server: \"{1}\"; Database: \"{2}\"; FilePath: \"{3}\".", nameof(ScriptTriggers), server, database, file.FullName);

            var originalOptions = scripter.Options;
            try
            {
                runInfo.Logger.LogDebug("Job_ScriptDatabaseItems", "Database", database.Name, "DatabaseItemTypes", Strings.Db_DatabaseTriggers);

                var monitorOptions = new ScriptingOptions
                                     {
                                         ScriptBatchTerminator = true,
                                         NoCommandTerminator = false
                                     };
                scripter.Options = monitorOptions;

                var scriptDatabaseContext = false;
                logger.Debug("{0}. Fetching tables...", nameof(ScriptTriggers));
                // Tables with no non-system triggers add nothing to the script.
                foreach (var table in database.Tables.OfType<Table>()
                                              .Where(x => !x.IsSystemObject))
                {
                    logger.Debug("{0}. Fetching triggers... Table: \"{1}\".", nameof(ScriptTriggers), table);
                    var triggers = table.Triggers.OfType<Trigger>()
                                        .Where(x => !x.IsSystemObject)
                                        .ToArray();
                    if (triggers.Any())
                    {
                        if (!scriptDatabaseContext)
                        {
                            logger.Debug("{0}. Scripting database context... Database: \"{1}\".", nameof(ScriptTriggers), database);
                            file.Append(GetDatabaseContextStatement(database));
                            scriptDatabaseContext = true;
                        }
                        foreach (var trigger in triggers)
                        {
                            logger.Debug("{0}. Scripting trigger... Trigger: \"{1}\".", nameof(ScriptTriggers), trigger);

                            var lines = scripter.EnumScript(new SqlSmoObject[] { trigger })
                                                .AddEvery("GO");
                            file.Append(lines);
                        }
                    }
                }

                logger.Debug("{0}. Fetching viewes...", nameof(ScriptTriggers));
                // View triggers are read here even when ScriptViews is off; a trigger on a view
                // that was not scripted is still written.
                foreach (var view in database.Views.OfType<View>()
                                             .Where(x => !x.IsSystemObject))
                {
                    logger.Debug("{0}. Fetching triggers... View: \"{1}\".", nameof(ScriptTriggers), view);
                    var triggers = view.Triggers.OfType<Trigger>()
                                       .Where(x => !x.IsSystemObject)
                                       .ToArray();
                    if (triggers.Any())
                    {
                        if (!scriptDatabaseContext)
                        {
                            logger.Debug("{0}. Scripting database context... Database: \"{1}\".", nameof(ScriptTriggers), database);
                            file.Append(GetDatabaseContextStatement(database));
                            scriptDatabaseContext = true;
                        }
                        foreach (var trigger in triggers)
                        {
                            logger.Debug("{0}. Scripting trigger... Trigger: \"{1}\".", nameof(ScriptTriggers), trigger);

                            var lines = scripter.EnumScript(new SqlSmoObject[] { trigger })
                                                .AddEvery("GO");
                            file.Append(lines);
                        }
                    }
                }

                // The filtered query is evaluated twice, once to test for any trigger and again to
                // enumerate them.
                if (database.Triggers.OfType<DatabaseDdlTrigger>()
                        .Where(x => !x.IsSystemObject)
                        .Any())
                {
                    var databaseTriggers = database.Triggers.OfType<DatabaseDdlTrigger>()
                                                   .Where(x => !x.IsSystemObject);
                    if (!scriptDatabaseContext)
                    {
                        logger.Debug("{0}. Scripting database context... Database: \"{1}\".", nameof(ScriptTriggers), database);
                        file.Append(GetDatabaseContextStatement(database));
                        scriptDatabaseContext = true;
                    }
                    foreach (var trigger in databaseTriggers)
                    {
                        logger.Debug("{0}. Scripting database trigger... Trigger: \"{1}\".", nameof(ScriptTriggers), trigger);

                        var lines = scripter.EnumScript(new SqlSmoObject[] { trigger })
                                            .AddEvery("GO");
                        file.Append(lines);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, nameof(ScriptTriggers));
                throw;
            }
            finally
            {
                scripter.Options = originalOptions;
            }

            logger.Debug("{0}. Return.", nameof(ScriptTriggers));
        }

        /// <summary>
        /// Scripts every full-text catalog SMO lists for the database; it runs after indexes and
        /// triggers, and writes nothing but its marker when there are none.
        /// </summary>
        private static void ScriptFullTextCatalogs(Server server, Database database, FileInfo file, Scripter scripter, JobRunInfo runInfo, ScriptingBackupOptions scriptOptions)
        {
            var logger = Log;
            logger.Debug("{0}. Server: \"{1}\"; Database: \"{2}\"; FilePath: \"{3}\".", nameof(ScriptFullTextCatalogs), server, database, file.FullName);

            var originalOptions = scripter.Options;
            try
            {
                runInfo.Logger.LogDebug("Job_ScriptDatabaseItems", "Database", database.Name, "DatabaseItemTypes", Strings.Db_DatabaseFullTextCatalogs);

                var monitorOptions = new ScriptingOptions
                                     {
                                         ScriptBatchTerminator = true,
                                         NoCommandTerminator = false,
                                         Permissions = scriptOptions?.ScriptPermissions ?? true,
                                         FullTextCatalogs = true
                                     };
                scripter.Options = monitorOptions;

                logger.Debug("{0}. Fetching full text catalogs...", nameof(ScriptFullTextCatalogs));
                // No system-object filter is applied to catalogs.
                var fullTextCatalogs = database.FullTextCatalogs.OfType<FullTextCatalog>()
                                               .ToArray();
                if (fullTextCatalogs.Any())
                {
                    logger.Debug("{0}. Scripting database context... Database: \"{1}\".", nameof(ScriptFullTextCatalogs), database);
                    file.Append(GetDatabaseContextStatement(database));

                    foreach (var fullTextCatalog in fullTextCatalogs)
                    {
                        logger.Debug("{0}. Scripting full text catalog... Catalog: \"{1}\".", nameof(ScriptFullTextCatalogs), fullTextCatalog);

                        var lines = scripter.EnumScript(new SqlSmoObject[] { fullTextCatalog })
                                            .AddEvery("GO");
                        file.Append(lines);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, nameof(ScriptFullTextCatalogs));
                throw;
            }
            finally
            {
                scripter.Options = originalOptions;
            }

            logger.Debug("{0}. Return.", nameof(ScriptFullTextCatalogs));
        }

        /// <summary>
        /// Scripts the database's certificates. PrimaryObject false leaves out each certificate's
        /// own CREATE statement, so the output holds only what the other enabled options add, such
        /// as permissions.
        /// </summary>
        private static void ScriptCertificates(Server server, Database database, FileInfo file, Scripter scripter, JobRunInfo runInfo, ScriptingBackupOptions scriptOptions)
        {
            var logger = Log;
            logger.Debug("{0}. Server: \"{1}\"; Database: \"{2}\"; FilePath: \"{3}\".", nameof(ScriptCertificates), server, database, file.FullName);

            var originalOptions = scripter.Options;
            try
            {
                runInfo.Logger.LogDebug("Job_ScriptDatabaseItems", "Database", database.Name, "DatabaseItemTypes", Strings.Db_DatabaseCertificates);

                // Permissions follow ScriptPermissions as in the other sections; with permissions
                // off and PrimaryObject false, each certificate can yield an empty script.
                var monitorOptions = new ScriptingOptions
                                     {
                                         ScriptBatchTerminator = true,
                                         NoCommandTerminator = false,
                                         Permissions = scriptOptions?.ScriptPermissions ?? true,
                                         PrimaryObject = false
                                     };
                scripter.Options = monitorOptions;

                logger.Debug("{0}. Fetching certificates...", nameof(ScriptCertificates));
                var certificates = database.Certificates.OfType<Certificate>()
                                           .ToArray();
                if (certificates.Any())
                {
                    logger.Debug("{0}. Scripting database context... Database: \"{1}\".", nameof(ScriptCertificates), database);
                    file.Append(GetDatabaseContextStatement(database));

                    foreach (var certificate in certificates)
                    {
                        logger.Debug("{0}. Scripting certificate... Certificate: \"{1}\".", nameof(ScriptCertificates), certificate);

                        var lines = scripter.EnumScript(new SqlSmoObject[] { certificate })
                                            .AddEvery("GO");
                        file.Append(lines);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, nameof(ScriptCertificates));
                throw;
            }
            finally
            {
                scripter.Options = originalOptions;
            }

            logger.Debug("{0}. Return.", nameof(ScriptCertificates));
        }

        /// <summary>
        /// Opens the file in Append mode for every call, creating it when missing, and closes it
        /// afterwards. The lazy sequences from EnumScript are evaluated while the file is open, so
        /// an SMO error or cancel part-way leaves the lines already written in the file.
        /// </summary>
        private static void Append(this FileInfo file, IEnumerable<string> lines)
        {
            // FileAccess.Write with Append mode positions each write at the current end of the
            // file.
            using (var stream = file.Open(FileMode.Append, FileAccess.Write))
            using (var writer = new StreamWriter(stream))
            {
                Append(writer, lines);
            }
        }

        /// <summary>
        /// Yields the USE and GO lines that switch the replayed script into the target database.
        /// Example: a database named a]b yields USE [a]]b], since the escaped bracket keeps the
        /// name inside one delimited identifier.
        /// </summary>
        private static IEnumerable<string> GetDatabaseContextStatement(Database database)
        {
            yield return $"USE [{EscapeIdentifier(database.Name)}]";
            yield return "GO";
        }

        /// <summary>
        /// Writes each string with WriteLine; a string holding several lines is written as it is,
        /// followed by one line break.
        /// </summary>
        private static void Append(this StreamWriter writer, IEnumerable<string> lines)
        {
            foreach (var line in lines)
            {
                writer.WriteLine(line);
            }
        }

        /// <summary>
        /// Interleaves a fixed value after each item. Example: ["A", "B"] with "GO" yields A, GO,
        /// B, GO; an empty input yields nothing, so no stray GO is written.
        /// </summary>
        public static IEnumerable<T> AddEvery<T>(this IEnumerable<T> lines, T value)
        {
            foreach (var line in lines)
            {
                yield return line;
                yield return value;
            }
        }

        /// <summary>
        /// Like the value overload, but the inserted item is computed from the item it follows.
        /// </summary>
        private static IEnumerable<T> AddEvery<T>(this IEnumerable<T> lines, Func<T, T> func)
        {
            foreach (var line in lines)
            {
                // The function runs before the item is yielded, so a throwing function stops the
                // sequence before that item is written.
                var result = func(line);
                yield return line;
                yield return result;
            }
        }

        private static string GetFullName(this ScriptSchemaObjectBase smoObject)
        {
            return $"[{smoObject.Schema}].[{smoObject.Name}]";
        }

        /// <summary>
        /// Doubles closing brackets for use inside [...] identifiers; null stays null, and opening
        /// brackets are left as they are.
        /// </summary>
        private static string EscapeIdentifier(string name)
        {
            return name?.Replace("]", "]]");
        }

        /// <summary>
        /// Opens and closes a connection to master and throws on failure, through the client the
        /// job's runs connect with (SqlServerHelper, System.Data.SqlClient): SMO's client needs its
        /// native SNI library, which does not load under Mono.
        /// </summary>
        public static void TestConnection(RemoteDatabaseConnectionInfo connectionInfo)
        {
            using (var connection = SqlServerHelper.CreateSqlConnection(connectionInfo, "master"))
            {
                connection.Open();
            }
        }

        /// <summary>
        /// Rebuilds a database by replaying scripts: drops any existing database of that name, then
        /// streams every backup point's file in array order as one continuous script, executing
        /// each GO-separated batch on a single connection. The buffer carries over between files,
        /// so a batch may start in one file and end in the next. On failure the current buffer is
        /// logged and the exception rethrown.
        /// </summary>
        public static void RestoreDatabaseSql(RemoteDatabaseConnectionInfo connectionInfo, string databaseName, IRestoreOptions restoreOptions, BackupPoint[] backupPoints, CancellationToken cancellationToken)
        {
            var logger = Log;
            logger.Debug("{0}. Begin. DatabaseName: \"{1}\"; SqlServer: \"{2}\"; BackupPointsLength: \"{3}\".",
                         nameof(RestoreDatabaseSql), databaseName, connectionInfo.Server, backupPoints.Length);

            var environmentAccessor = global::Net.Tortevik.DorneDex.Provider.Context.ProductInfo.ProductProvider.EnvironmentInfo;
            var helper = new CustomTimeoutsHelper(environmentAccessor.GetSettingsPath());

            // A "Short" remote SQL timeout in the custom timeouts settings overrides the
            // connection info's timeout; when the node is missing or unreadable,
            // connectionInfo.Timeout is used.
            var statementTimeout = helper.TryGet<int>(CustomTimeoutsHelper.CombineNodes("TimeoutConfiguration", "RemoteSQL", "Short"), out var value) ? value : connectionInfo.Timeout;

            // Connects to master, because the target database is about to be dropped and may not
            // exist.
            var connection = new ServerConnection(new SqlConnection(connectionInfo.GetConnectionString("master", true)))
                             {
                                 StatementTimeout = statementTimeout
                             };

            // Declared outside the try so the catch block can log the batch that was being built
            // or executed when the error happened.
            var body = new StringBuilder();
            try
            {
                var server = new Server(connection);
                // Same null-for-missing lookup as in ScriptDatabase; a missing database only skips
                // the drop.
                var database = server.Databases[databaseName];
                if (database == null)
                {
                    logger.Debug("{0}. Database does not exist. Database: \"{1}\".", nameof(RestoreDatabaseSql), databaseName);
                }
                else
                {
                    logger.Debug("{0}. Killing database... Database: \"{1}\".", nameof(RestoreDatabaseSql), database.Urn);
                    // SMO's KillDatabase ends active connections to the database and drops it, so
                    // the replayed CREATE DATABASE does not collide with an existing one.
                    server.KillDatabase(database.Name);
                }

                // Each line goes through ProcessLineReplacement before the GO test, and each full
                // batch through BlockReplacement in ExecuteQuery just before it runs.
                var replacementDbNameHandler = new ReplacementDbNameHandler(databaseName);

                // statementNumber counts executed batches across all files; lineNumber counts
                // lines in the current batch and is used only in trace output.
                var statementNumber = 0ul;
                var lineNumber = 0ul;
                // Runs batches on SMO's underlying SqlConnection, so they share the session, and
                // any database switch made by a batch or by AfterCreateDatabase carries into later
                // batches.
                using (var sqlConnection = server.ConnectionContext.SqlConnectionObject)
                {
                    logger.Debug("{0}. Connection timeout: \"{1}\"; Statement timeout: \"{2}\".",
                                 nameof(RestoreDatabaseSql), sqlConnection.ConnectionTimeout, connection.StatementTimeout);

                    foreach (var backupPoint in backupPoints)
                    {
                        // Files are read in the order of the backupPoints array; no sorting
                        // happens here.
                        using (var reader = backupPoint.BackupFile.OpenText())
                        {
                            string line;
                            while ((line = reader.ReadLine()) != null)
                            {
                                line = replacementDbNameHandler.ProcessLineReplacement(line);

                                // Checked once per line, so a cancel is seen between lines; a
                                // batch already executing is not interrupted by this check.
                                cancellationToken.ThrowIfCancellationRequested();

                                // Only lines beginning with GO, in any case, are trimmed at the
                                // end and compared. Example: "go  " is a separator, "  GO" with
                                // leading spaces and "GO 5" are added to the batch as text, and
                                // "GOTO x" is added too because its trimmed form is not GO.
                                var trimmedLine = line.StartsWith("GO", StringComparison.InvariantCultureIgnoreCase)
                                            ? line.TrimEnd()
                                            : null;

                                if ("GO".Equals(trimmedLine, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    logger.Trace("{0}. Execute the SQL statement:\r\n{1}", nameof(RestoreDatabaseSql), body);

                                    ExecuteQuery(replacementDbNameHandler,body, sqlConnection);

                                    // Only the very first batch of the whole restore is tested, so
                                    // a CREATE DATABASE in any later batch does not trigger the
                                    // user cleanup.
                                    if (statementNumber == 0 && IsCreateDatabaseStatement(body))
                                    {
                                        AfterCreateDatabase(sqlConnection, databaseName);
                                    }

                                    logger.Trace("{0}. Clear the text buffer. Statement number: \"{1}\".", nameof(RestoreDatabaseSql), statementNumber);
                                    body.Clear();

                                    statementNumber += 1;
                                    // The statement counter advances only on a GO line; an empty
                                    // buffer before a GO is still executed and counted.
                                    lineNumber = 0;
                                }
                                else
                                {
                                    logger.Trace("{0}. Append line #{1} to the text buffer:\r\n{2}", nameof(RestoreDatabaseSql), lineNumber, line);

                                    body.AppendLine(line);

                                    lineNumber += 1;
                                }
                            }
                        }
                    }

                    // Text after the last GO in the last file is executed as a final batch; a
                    // buffer holding only blank lines still has a non-zero length and is executed.
                    if (body.Length != 0)
                    {
                        // Execute the last statement
                        logger.Trace("{0}. Execute the last SQL statement:\r\n{1}", nameof(RestoreDatabaseSql), body);
                        ExecuteQuery(replacementDbNameHandler, body, sqlConnection);
                    }
                }

                logger.Info("{0}. The database restored successfully. Database: \"{1}\".", nameof(RestoreDatabaseSql), databaseName);
            }
            catch (Exception ex)
            {
                // Logs the buffered batch with the error so the failing SQL is visible;
                // ExecuteQuery's wrapper exception also carries it.
                logger.Error(ex, "{0}. SQL script error:\r\n{1}", nameof(RestoreDatabaseSql), body);
                throw;
            }
            finally
            {
                // Runs on success and failure; the SqlConnection was already disposed by its using
                // block when execution got that far.
                connection.Disconnect();
            }

            logger.Debug("{0}. Return.", nameof(RestoreDatabaseSql));
        }

        /// <summary>
        /// Runs once after the first batch created the database. It switches the shared connection
        /// into the new database and drops its principals of type 'U', one at a time. Every failure
        /// is logged and swallowed, so the restore continues with the next batch either way.
        /// </summary>
        private static void AfterCreateDatabase(SqlConnection connection, string databaseName)
        {
            var logger = Log;
            logger.Debug("{0}. Begin. DatabaseName: \"{1}\".", nameof(AfterCreateDatabase), databaseName);

            try
            {
                // Changes the database of the connection that keeps running the restore batches,
                // so the following batches execute in the new database.
                connection.ChangeDatabase(databaseName);

                DbUserInfo[] users;
                using (var command = connection.CreateCommand())
                {
                    // Type 'U' in sys.database_principals selects Windows users only; SQL users,
                    // roles and groups are left in place.
                    command.CommandText = @"select [name] as [Name] from sys.database_principals where type = 'U'";
                    users = command.SqlQuery<DbUserInfo>()
                                   .ToArray();
                }

                // The array is read in full before any drop, so the reader is closed before the
                // DROP commands run on the same connection.
                foreach (var user in users)
                {
                    logger.Debug("{0}. Drop user: \"{1}\".", nameof(AfterCreateDatabase), user.Name);

                    // SQL Server error 15138 marks a user that owns a schema; those schemas are
                    // handed to dbo and the drop is tried once more, with each step logging its
                    // own failure. Any other error only logs and moves on to the next user.
                    try
                    {
                        DropUser(connection, user);
                    }
                    catch (SqlException ex) when (ex.Number == 15138)
                    {
                        logger.Warn(ex, "{0}. The database principal owns a schema in the database, and cannot be dropped.", nameof(AfterCreateDatabase));
                        try
                        {
                            AlterPrincipialOwners(connection, user.Name, "dbo");
                        }
                        catch (Exception alterEx)
                        {
                            logger.Error(alterEx, "{0}. Failed to move schema owner.", nameof(AfterCreateDatabase));
                        }

                        try
                        {
                            DropUser(connection, user);
                        }
                        catch (Exception dropEx)
                        {
                            logger.Error(dropEx, "{0}. Failed to drop the database user.", nameof(AfterCreateDatabase));
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.Error(ex, "{0}. Failed to drop the database user.", nameof(AfterCreateDatabase));
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, nameof(AfterCreateDatabase));
            }
        }

        /// <summary>
        /// Drops one user by name, with closing brackets escaped so the name stays one identifier.
        /// </summary>
        private static void DropUser(SqlConnection connection, DbUserInfo user)
        {
            using (var command = connection.CreateCommand())
            {
                command.CommandText = $"drop user [{EscapeIdentifier(user.Name)}]";
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Hands every schema owned by fromOwner to toOwner. The owner is passed as a query
        /// parameter, while schema and owner names in the ALTER statement are bracket-escaped,
        /// since object names cannot be parameters.
        /// </summary>
        private static void AlterPrincipialOwners(SqlConnection connection, string fromOwner, string toOwner)
        {
            var logger = Log;
            logger.Debug("{0}. Begin. FromOwner: \"{1}\"; ToOwner: \"{2}\".", nameof(AlterPrincipialOwners), fromOwner, toOwner);

            SchemaOwner[] schemaOwners;
            using (var command = connection.CreateCommand())
            {
                // Joins schemas to their owning principal; the aliases match the SchemaOwner
                // property names that SqlQuery fills.
                command.CommandText = @"select s.name AS [SchemaName], dp1.name AS [OnerName] from sys.schemas as s inner join sys.database_principals as dp1 ON dp1.principal_id = s.principal_id where dp1.name = @FromOwner";
                command.Parameters.AddWithValue("@FromOwner", fromOwner);

                schemaOwners = command.SqlQuery<SchemaOwner>()
                                      .ToArray();
            }

            foreach (var schemaOwner in schemaOwners)
            {
                logger.Debug("{0}. Alter authorization. Schema: \"{1}\"; FromOwner: \"{1}\"; ToOwner: \"{2}\".", nameof(AlterPrincipialOwners), schemaOwner.SchemaName, fromOwner, toOwner);

                using (var alterCommand = connection.CreateCommand())
                {
                    // One ALTER AUTHORIZATION per schema; a failure stops the loop and surfaces to
                    // the caller, which logs it and still attempts the drop.
                    alterCommand.CommandText = $"alter authorization on schema::[{EscapeIdentifier(schemaOwner.SchemaName)}] to [{EscapeIdentifier(toOwner)}]";
                    alterCommand.ExecuteNonQuery();
                }
            }

            logger.Debug("{0}. Return.", nameof(AlterPrincipialOwners));
        }

        /// <summary>
        /// Row shape for the user query; the Name property matches the column alias in the SELECT.
        /// </summary>
        private class DbUserInfo
        {
            public string Name { get; set; }
        }

        /// <summary>
        /// Row shape for the schema-owner query; each property name matches a column alias,
        /// OnerName included.
        /// </summary>
        private class SchemaOwner
        {
            public string SchemaName { get; set; }

            public string OnerName { get; set; }
        }

        /// <summary>
        /// Matches CREATE, one separator character, DATABASE, one separator character and a
        /// bracketed name with no brackets inside; Multiline lets ^ match at any line start.
        /// Example: "CREATE DATABASE [Sales]" matches, while "CREATE  DATABASE [Sales]" with two
        /// spaces, "CREATE DATABASE Sales" and a tab separator (not a \p{Z} character) do not.
        /// </summary>
        private static bool IsCreateDatabaseStatement(StringBuilder text)
        {
            var createDbRegex = new Regex(@"(^|\p{Z})CREATE\p{Z}DATABASE\p{Z}\[[^\[\]]+\]", RegexOptions.IgnoreCase | RegexOptions.Multiline);
            return createDbRegex.IsMatch(text.ToString());
        }

        /// <summary>
        /// Runs one batch as plain text with ExecuteNonQuery after applying the block replacement.
        /// Any failure is rethrown as InvalidOperationException whose message holds the batch text
        /// before replacement, with the original error as the inner exception.
        /// </summary>
        private static void ExecuteQuery(ReplacementDbNameHandler replacementDbNameHandler, StringBuilder text, SqlConnection connection)
        {
            try
            {
                // The block replacement works on the whole batch, after the per-line replacements
                // already applied while reading.
                var script = replacementDbNameHandler.BlockReplacement(text.ToString());

                using (var command = connection.CreateCommand())
                {
                    command.CommandType = System.Data.CommandType.Text;
                    command.CommandText = script;
                    command.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException($"T-SQL command error: {text}", ex);
            }
        }

        /// <summary>
        /// Resolves the logger named after this class on every access; each method copies it into a
        /// local once at its start.
        /// </summary>
        private static NLog.Logger Log
        {
            get { return LogManager.GetCurrentClassLogger(); }
        }
    }
}
