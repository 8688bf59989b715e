/*
 * Writes a SQL Server database out as one T-SQL script file through SMO, and runs such script
 * files back against a server. ScriptDatabase connects, deletes any old file and prefetches the
 * database's objects. It then calls one section method per object kind in a fixed order; each
 * appends a marker comment line, a USE block and the scripted objects, with GO after every
 * fragment. One Scripter is shared by all sections, each swapping in its own ScriptingOptions and
 * restoring the previous ones when done, and progress events abort the work once the job has a
 * close code. RestoreDatabaseSql removes the target database, then cuts each backup file into
 * batches at GO lines and executes them in order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Microsoft.SqlServer.Management.Common;
using Microsoft.SqlServer.Management.Sdk.Sfc;
using Microsoft.SqlServer.Management.Smo;
using Net.Tortevik.DorneDex.Job.Business.CustomException;
using Net.Tortevik.DorneDex.Job.Business.Common.Job;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Net.Tortevik.DorneDex.Client.Resources.Data;
using Tortevik.NET.DorneDex.Job.Sql.Impl;
using NLog;
using JobRunInfo = Net.Tortevik.DorneDex.Job.Business.Common.Job.JobRunInfo;

namespace Tortevik.NET.DorneDex.Job.Sql.Business
{
	/// <summary>
	/// Static helpers for scripting and restoring; the AddEvery and GetFullName extension methods
	/// are private and only serve the methods of this class.
	/// </summary>
	public static class SqlServerScripter
	{
		/// <summary>
		/// Value given to the connect, statement and lock timeouts of the restore connection; the
		/// scripting and test connections keep the ServerConnection defaults.
		/// </summary>
		private const int RestoreConnectionTimeout = 120;

		/// <summary>
		/// Replaces the file at filePath with a script of databaseName. A null options object turns
		/// every section on and scripts permissions; when options are given, each section flag is
		/// read as it stands. If the database is not found, only a debug line is logged and no file
		/// is deleted or written. Any error is logged and rethrown after the cancel handler is
		/// removed and the connection is closed.
		/// </summary>
		public static void ScriptDatabase(
			RemoteDatabaseConnectionInfo connectionInfo,
			string databaseName,
			string filePath,
			JobRunInfo runInfo,
			ScriptingBackupOption options = null)
		{
			Log.Debug(
				"{0}. ConnectionInfo: \"{1}\"; DatabaseName: \"{2}\"; FIlePath: \"{3}\"",
				nameof (ScriptDatabase),
				(object) connectionInfo,
				(object) databaseName,
				(object) filePath);
			// The connection uses the login and password from connectionInfo; SMO opens it when
			// Server first needs it, and the finally block disconnects it on every path.
			ServerConnection serverConnection = new ServerConnection(connectionInfo.Server, connectionInfo.UserName, connectionInfo.Password);
			// Subscribes the static cancel handler for the length of the call; the finally block
			// removes it again with an equal delegate, which matches because delegates to the same
			// static method compare equal.
			runInfo.OnCancelled += new EventHandler<EventArgs>(SqlServerScripter.RunInfoOnOnCancelled);
			try
			{
				Server server = new Server(serverConnection);
				// The SMO database collection returns null for an unknown name, which the check
				// below relies on to skip all scripting.
				Database database = server.Databases[databaseName];
				if (database != null)
				{
					// Deleting first matters because every Append call opens the file in append
					// mode; without it the new script would be written after the old one.
					FileInfo file = new FileInfo(filePath);
					if (file.Exists)
						file.Delete();
					Log.Debug("{0}. Scripting database... Urn: \"{1}\"", nameof (ScriptDatabase), (object) ((SqlSmoObject) database).Urn);
					Scripter scripter = new Scripter(server);
					// Scripter.PrefetchObjects together with database.PrefetchObjects below asks
					// SMO to load object metadata up front, before the section loops read
					// collections and properties object by object.
					scripter.PrefetchObjects = true;
					// Both progress handlers poll runInfo.ProcessCloseCode; once it has a value
					// they throw JobCancelledException with that code from inside the running SMO
					// call, which ends the current section and reaches the catch below. While
					// there is no close code the handler just returns and scripting goes on.
					scripter.DiscoveryProgress += (ProgressReportEventHandler) ((sender,
					                                                             args) =>
					{
						int? processCloseCode = runInfo.ProcessCloseCode;
						if (!processCloseCode.HasValue)
							return;
						throw new JobCancelledException(processCloseCode.Value);
					});
					scripter.ScriptingProgress += (ProgressReportEventHandler) ((sender,
					                                                             args) =>
					{
						int? processCloseCode = runInfo.ProcessCloseCode;
						if (!processCloseCode.HasValue)
							return;
						throw new JobCancelledException(processCloseCode.Value);
					});
					Log.Debug("{0}. Prefetching database objects... Database: \"{1}\"", nameof (ScriptDatabase), (object) database);
					// Job-log message naming the database under the key Database, shown before the
					// prefetch, which can take a while on large databases.
					runInfo.Logger.LogInfo("Job_PrefetchDatabaseItems", "Database", database.Name);
					database.PrefetchObjects();
					Log.Debug("{0}. Scripting database objects... Database: \"{1}\"", nameof (ScriptDatabase), (object) database);
					// Each block writes its marker comment line even when the section then finds
					// nothing to script. Functions and procedures are written twice: stub headers
					// before tables and views, and full definitions after them, with indexes and
					// triggers following the tables they belong to.
					if (options?.ScriptDatabaseHeader ?? true)
					{
						SqlServerScripter.Append(file, new[] { "-- Database definition" });
						SqlServerScripter.ScriptDatabaseHeader(server, database, file, scripter, runInfo, options);
					}
					if (options?.ScriptRolesAndUsers ?? true)
					{
						SqlServerScripter.Append(file, new[] { "-- Roles and Users" });
						SqlServerScripter.ScriptRolesAndUsers(server, database, file, scripter, runInfo, options);
					}
					if (options?.ScriptSchemas ?? true)
					{
						SqlServerScripter.Append(file, new[] { "-- Schemas" });
						SqlServerScripter.ScriptSchemas(server, database, file, scripter, runInfo, options);
					}
					if (options?.ScriptUserDefinedTypes ?? true)
					{
						SqlServerScripter.Append(file, new[] { "-- User Defined Types" });
						SqlServerScripter.ScriptUserDefinedTypes(server, database, file, scripter, runInfo, options);
					}
					if (options?.ScriptAssemblies ?? true)
					{
						SqlServerScripter.Append(file, new[] { "-- Assemblies" });
						SqlServerScripter.ScriptAssemblies(server, database, file, scripter, runInfo, options);
					}
					if (options?.ScriptUserDefinedAggregates ?? true)
					{
						SqlServerScripter.Append(file, new[] { "-- User Defined Aggregates" });
						SqlServerScripter.ScriptUserDefinedAggregates(server, database, file, scripter, runInfo, options);
					}
					if (options?.ScriptUserDefinedFunctionsAndProcedures ?? true)
					{
						SqlServerScripter.Append(file, new[] { "-- User Defined Functions and Procedures (headers)" });
						// The headers pass takes no options argument, so Permissions stays at the
						// ScriptingOptions default there; permissions for these objects come with
						// the full definitions in ScriptExecBodies.
						SqlServerScripter.ScriptExecHeaders(server, database, file, scripter, runInfo);
					}
					if (options?.ScriptTabes ?? true)
					{
						SqlServerScripter.Append(file, new[] { "-- Tables" });
						SqlServerScripter.ScriptTables(server, database, file, scripter, runInfo, options);
					}
					// Runs when views or the function and procedure flag is on, because inline
					// functions are scripted here along with views. With options null the left
					// side is already true and the right side is not evaluated. Example:
					// ScriptViews false and the function flag true scripts only inline functions.
					if ((options?.ScriptViews ?? true) || options.ScriptUserDefinedFunctionsAndProcedures)
					{
						SqlServerScripter.Append(file, new[] { "-- Viewes and Inline Functions" });
						SqlServerScripter.ScriptViewesAndInlineFunctions(server, database, file, scripter, runInfo, options);
					}
					if (options?.ScriptUserDefinedFunctionsAndProcedures ?? true)
					{
						SqlServerScripter.Append(file, new[] { "-- User Defined Functions and Procedures (definitions)" });
						SqlServerScripter.ScriptExecBodies(server, database, file, scripter, runInfo, options);
					}
					// Indexes and triggers take no options argument, so ScriptPermissions has no
					// effect on these two sections.
					if (options?.ScriptIndexes ?? true)
					{
						SqlServerScripter.Append(file, new[] { "-- Indexes" });
						SqlServerScripter.ScriptIndexes(server, database, file, scripter, runInfo);
					}
					if (options?.ScriptTriggers ?? true)
					{
						SqlServerScripter.Append(file, new[] { "-- Triggers" });
						SqlServerScripter.ScriptTriggers(server, database, file, scripter, runInfo);
					}
					if (options?.ScriptFullTextCatalogs ?? true)
					{
						SqlServerScripter.Append(file, new[] { "-- Full Text Catalogs" });
						SqlServerScripter.ScriptFullTextCatalogs(server, database, file, scripter, runInfo, options);
					}
					if (options?.ScriptCertificates ?? true)
					{
						SqlServerScripter.Append(file, new[] { "-- Certificates" });
						SqlServerScripter.ScriptCertificates(server, database, file, scripter, runInfo, options);
					}
				}
				else
					Log.Debug("{0}. Database does not exist. Database: \"{1}\"", nameof (ScriptDatabase), (object) databaseName);
			}
			catch (Exception ex)
			{
				// Logs every failure, a cancellation included, and rethrows it unchanged so the
				// caller sees the original exception.
				Log.Error(ex, nameof (ScriptDatabase));
				throw;
			}
			finally
			{
				// Removing the handler here keeps the run from holding a subscription to this
				// class after the call, whatever the outcome.
				runInfo.OnCancelled -= new EventHandler<EventArgs>(SqlServerScripter.RunInfoOnOnCancelled);
				// Runs on every path, including when the database was not found.
				serverConnection.Disconnect();
			}
			Log.Debug("{0}. Return", nameof (ScriptDatabase));
		}

		/// <summary>
		/// Handler for the run's OnCancelled event: it throws JobCancelledException carrying the
		/// run's close code, or 0 when the code has no value. A sender that is not an IJobRunInfo
		/// is ignored. The exception is raised on whichever thread raises the event.
		/// </summary>
		private static void RunInfoOnOnCancelled(object sender, EventArgs eventArgs)
		{
			IJobRunInfo jobRunInfo = (IJobRunInfo) (sender as IJobRunInfo);
			if (jobRunInfo != null)
				throw new JobCancelledException(jobRunInfo.ProcessCloseCode.GetValueOrDefault());
		}

		/// <summary>
		/// Scripts the database object itself with extended properties, full-text catalogs with
		/// their root path, all DRI and optional permissions. Like every section method, it keeps
		/// the Scripter's previous Options and restores them in finally, so a failure here still
		/// hands the shared Scripter back as it was given.
		/// </summary>
		private static void ScriptDatabaseHeader(
			Server server,
			Database database,
			FileInfo file,
			Scripter scripter,
			JobRunInfo runInfo,
			ScriptingBackupOption scriptOptions)
		{
			SqlServerScripter.Log.Debug("{0}. Server: \"{1}\"; Database: \"{2}\"; FilePath: \"{3}\"", (object) nameof (ScriptDatabaseHeader), (object) server, (object) database, (object) file.FullName);
			ScriptingOptions options = scripter.Options;
			try
			{
				runInfo.Logger.LogDebug("Job_ScriptDatabase", "Database", database.Name);
				// A new ScriptingOptions per section means no setting from an earlier section
				// carries over; anything not set here keeps the library default.
				ScriptingOptions scriptingOptions = new ScriptingOptions();
				scriptingOptions.ExtendedProperties = true;
				scriptingOptions.IncludeHeaders = true;
				scriptingOptions.FullTextCatalogs = true;
				scriptingOptions.IncludeFullTextCatalogRootPath = true;
				scriptingOptions.ScriptBatchTerminator = true;
				scriptingOptions.DriAll = true;
				scriptingOptions.Permissions = scriptOptions?.ScriptPermissions ?? true;
				scriptingOptions.IncludeScriptingParametersHeader = true;
				scripter.Options = scriptingOptions;
				SqlServerScripter.Log.Debug("{0}. Scripting database...", (object) nameof (ScriptDatabaseHeader));
				// EnumScript yields one string per statement, and AddEvery puts GO after each, so
				// every statement runs as its own batch on restore. Because AddEvery yields
				// lazily, the scripting work happens while Append is writing to the open file.
				SqlServerScripter.Append(file, scripter.EnumScript(new SqlSmoObject[] { database }).AddEvery<string>("GO"));
			}
			catch (Exception ex)
			{
				SqlServerScripter.Log.Error(ex, nameof (ScriptDatabaseHeader));
				throw;
			}
			finally
			{
				scripter.Options = options;
			}
			SqlServerScripter.Log.Debug("{0}. Return", (object) nameof (ScriptDatabaseHeader));
		}

		/// <summary>
		/// Writes database roles, then non-system users, then application roles, with role
		/// memberships, IF NOT EXISTS checks and optional permissions. The scriptDatabaseContext
		/// flag makes sure one USE block goes before the first group that has items; if all three
		/// groups are empty, only the section marker is written.
		/// </summary>
		private static void ScriptRolesAndUsers(
			Server server,
			Database database,
			FileInfo file,
			Scripter scripter,
			JobRunInfo runInfo,
			ScriptingBackupOption scriptOptions)
		{
			SqlServerScripter.Log.Debug("{0}. Scripting users... Server: \"{1}\"; Database: \"{2}\"; FilePath: \"{3}\"", (object) nameof (ScriptRolesAndUsers), (object) server, (object) database, (object) file.FullName);
			ScriptingOptions options = scripter.Options;
			try
			{
				// Strings.Ws_And2 is formatted with the two resource names, so the job log names
				// both item kinds in one message.
				runInfo.Logger.LogDebug("Job_ScriptDatabaseItems", "Database", database.Name, "DatabaseItemTypes", string.Format(Strings.Ws_And2, (object) Strings.Db_DatabaseUsers, (object) Strings.Db_DatabaseRoles));
				ScriptingOptions scriptingOptions = new ScriptingOptions();
				scriptingOptions.ExtendedProperties = true;
				scriptingOptions.AllowSystemObjects = false;
				scriptingOptions.IncludeHeaders = true;
				scriptingOptions.Permissions = scriptOptions?.ScriptPermissions ?? true;
				scriptingOptions.IncludeDatabaseRoleMemberships = true;
				scriptingOptions.ScriptBatchTerminator = true;
				scriptingOptions.NoCommandTerminator = false;
				scriptingOptions.DriAll = true;
				scriptingOptions.IncludeIfNotExists = true;
				scripter.Options = scriptingOptions;
				bool scriptDatabaseContext = false;
				SqlServerScripter.Log.Debug("{0}. Fetching roles...", (object) nameof (ScriptRolesAndUsers));
				// Roles are taken as listed, with no IsSystemObject filter, unlike users and
				// application roles below.
				DatabaseRole[] roles = (database.Roles).OfType<DatabaseRole>().ToArray<DatabaseRole>();
				if (roles.Any<DatabaseRole>())
				{
					SqlServerScripter.Log.Debug("{0}. Scripting database context... Database: \"{1}\"", (object) nameof (ScriptRolesAndUsers), (object) database);
					SqlServerScripter.Append(file, SqlServerScripter.GetDatabaseContextStatement(database));
					scriptDatabaseContext = true;
					foreach (DatabaseRole databaseRole in roles)
					{
						SqlServerScripter.Log.Debug("{0}. Scripting role... Role: \"{1}\"", (object) nameof (ScriptRolesAndUsers), (object) databaseRole);
						SqlServerScripter.Append(file, scripter.EnumScript(new SqlSmoObject[] { databaseRole }).AddEvery<string>("GO"));
					}
				}
				SqlServerScripter.Log.Debug("{0}. Fetching users...", (object) nameof (ScriptRolesAndUsers));
				// Users marked IsSystemObject are left out; ToArray fixes the list before any
				// writing starts.
				Microsoft.SqlServer.Management.Smo.User[] users = (database.Users).OfType<Microsoft.SqlServer.Management.Smo.User>().Where<Microsoft.SqlServer.Management.Smo.User>(x => !x.IsSystemObject).ToArray<Microsoft.SqlServer.Management.Smo.User>();
				if (users.Any<Microsoft.SqlServer.Management.Smo.User>())
				{
					if (!scriptDatabaseContext)
					{
						SqlServerScripter.Log.Debug("{0}. Scripting database context... Database: \"{1}\"", (object) nameof (ScriptRolesAndUsers), (object) database);
						SqlServerScripter.Append(file, SqlServerScripter.GetDatabaseContextStatement(database));
						scriptDatabaseContext = true;
					}
					foreach (Microsoft.SqlServer.Management.Smo.User user in users)
					{
						SqlServerScripter.Log.Debug("{0}. Scripting user... User: \"{1}\"", (object) nameof (ScriptRolesAndUsers), (object) user);
						SqlServerScripter.Append(file, scripter.EnumScript(new SqlSmoObject[] { user }).AddEvery<string>("GO"));
					}
				}
				SqlServerScripter.Log.Debug("{0}. Fetching application roles...", (object) nameof (ScriptRolesAndUsers));
				ApplicationRole[] applicationRoles = (database.ApplicationRoles).OfType<ApplicationRole>().ToArray<ApplicationRole>();
				if (applicationRoles.Any<ApplicationRole>())
				{
					if (!scriptDatabaseContext)
					{
						SqlServerScripter.Log.Debug("{0}. Scripting database context... Database: \"{1}\"", (object) nameof (ScriptRolesAndUsers), (object) database);
						// The flag is not set again here because no later step in this method
						// reads it.
						SqlServerScripter.Append(file, SqlServerScripter.GetDatabaseContextStatement(database));
					}
					foreach (ApplicationRole applicationRole in applicationRoles)
					{
						SqlServerScripter.Log.Debug("{0}. Scripting application role... ApplicationRole: \"{1}\"", (object) nameof (ScriptRolesAndUsers), (object) applicationRole);
						SqlServerScripter.Append(file, scripter.EnumScript(new SqlSmoObject[] { applicationRole }).AddEvery<string>("GO"));
					}
				}
			}
			catch (Exception ex)
			{
				SqlServerScripter.Log.Error(ex, nameof (ScriptRolesAndUsers));
				throw;
			}
			finally
			{
				scripter.Options = options;
			}
			SqlServerScripter.Log.Debug("{0}. Return", (object) nameof (ScriptRolesAndUsers));
		}

		/// <summary>
		/// Scripts each non-system schema, schema-qualified, with extended properties and optional
		/// permissions, after one USE block. With no such schemas only the marker line is written.
		/// </summary>
		private static void ScriptSchemas(
			Server server,
			Database database,
			FileInfo file,
			Scripter scripter,
			JobRunInfo runInfo,
			ScriptingBackupOption scriptOptions)
		{
			SqlServerScripter.Log.Debug("{0}. Server: \"{1}\"; Database: \"{2}\"; FilePath: \"{3}\"", (object) nameof (ScriptSchemas), (object) server, (object) database, (object) file.FullName);
			ScriptingOptions options = scripter.Options;
			try
			{
				runInfo.Logger.LogDebug("Job_ScriptDatabaseItems", "Database", database.Name, "DatabaseItemTypes", Strings.Db_DatbaseSchemas);
				ScriptingOptions scriptingOptions = new ScriptingOptions();
				scriptingOptions.ScriptSchema = true;
				scriptingOptions.SchemaQualify = true;
				scriptingOptions.Permissions = scriptOptions?.ScriptPermissions ?? true;
				scriptingOptions.ExtendedProperties = true;
				scriptingOptions.IncludeHeaders = true;
				scriptingOptions.ScriptBatchTerminator = true;
				scriptingOptions.NoCommandTerminator = false;
				scripter.Options = scriptingOptions;
				SqlServerScripter.Log.Debug("{0}. Fetching schemas...", (object) nameof (ScriptSchemas));
				Microsoft.SqlServer.Management.Smo.Schema[] schemas = (database.Schemas).OfType<Microsoft.SqlServer.Management.Smo.Schema>().Where<Microsoft.SqlServer.Management.Smo.Schema>(x => !x.IsSystemObject).ToArray<Microsoft.SqlServer.Management.Smo.Schema>();
				if (schemas.Any<Microsoft.SqlServer.Management.Smo.Schema>())
				{
					SqlServerScripter.Log.Debug("{0}. Scripting database context... Database: \"{1}\"", (object) nameof (ScriptSchemas), (object) database);
					SqlServerScripter.Append(file, SqlServerScripter.GetDatabaseContextStatement(database));
					foreach (Microsoft.SqlServer.Management.Smo.Schema schema in schemas)
					{
						SqlServerScripter.Log.Debug("{0}. Scripting schema... Schema: \"{1}\"", (object) nameof (ScriptSchemas), (object) schema);
						SqlServerScripter.Append(file, scripter.EnumScript(new SqlSmoObject[] { schema }).AddEvery<string>("GO"));
					}
				}
			}
			catch (Exception ex)
			{
				SqlServerScripter.Log.Error(ex, nameof (ScriptSchemas));
				throw;
			}
			finally
			{
				scripter.Options = options;
			}
			SqlServerScripter.Log.Debug("{0}. Return", (object) nameof (ScriptSchemas));
		}

		/// <summary>
		/// Scripts three kinds of user types in order: UserDefinedTypes, UserDefinedDataTypes and
		/// UserDefinedTableTypes, each with IF NOT EXISTS checks and optional permissions. As in
		/// ScriptRolesAndUsers, a single USE block is written before the first kind that has items,
		/// and nothing else when all three are empty.
		/// </summary>
		private static void ScriptUserDefinedTypes(
			Server server,
			Database database,
			FileInfo file,
			Scripter scripter,
			JobRunInfo runInfo,
			ScriptingBackupOption scriptOptions)
		{
			SqlServerScripter.Log.Debug("{0}. Server: \"{1}\"; Database: \"{2}\"; FilePath: \"{3}\"", (object) nameof (ScriptUserDefinedTypes), (object) server, (object) database, (object) file.FullName);
			ScriptingOptions options = scripter.Options;
			try
			{
				runInfo.Logger.LogDebug("Job_ScriptDatabaseItems", "Database", database.Name, "DatabaseItemTypes", Strings.Db_DatabaseUserTypes);
				ScriptingOptions scriptingOptions = new ScriptingOptions();
				scriptingOptions.ExtendedProperties = true;
				scriptingOptions.IncludeHeaders = true;
				scriptingOptions.FullTextCatalogs = true;
				scriptingOptions.Permissions = scriptOptions?.ScriptPermissions ?? true;
				scriptingOptions.IncludeFullTextCatalogRootPath = true;
				scriptingOptions.ScriptBatchTerminator = true;
				scriptingOptions.NoCommandTerminator = false;
				scriptingOptions.DriAll = true;
				scriptingOptions.IncludeIfNotExists = true;
				scripter.Options = scriptingOptions;
				bool scriptDatabaseContext = false;
				SqlServerScripter.Log.Debug("{0}. Fetching user defined types...", (object) nameof (ScriptUserDefinedTypes));
				// User-defined types, data types and table types are taken without an
				// IsSystemObject filter.
				UserDefinedType[] types = (database.UserDefinedTypes).OfType<UserDefinedType>().ToArray<UserDefinedType>();
				if (types.Any<UserDefinedType>())
				{
					SqlServerScripter.Log.Debug("{0}. Scripting database context... Database: \"{1}\"", (object) nameof (ScriptUserDefinedTypes), (object) database);
					SqlServerScripter.Append(file, SqlServerScripter.GetDatabaseContextStatement(database));
					scriptDatabaseContext = true;
					foreach (UserDefinedType userDefinedType in types)
					{
						SqlServerScripter.Log.Debug("{0}. Scripting user defined type... Type: \"{1}\"", (object) nameof (ScriptUserDefinedTypes), (object) userDefinedType);
						SqlServerScripter.Append(file, scripter.EnumScript(new SqlSmoObject[] { userDefinedType }).AddEvery<string>("GO"));
					}
				}
				SqlServerScripter.Log.Debug("{0}. Fetching user defined data types...", (object) nameof (ScriptUserDefinedTypes));
				UserDefinedDataType[] dataTypes = (database.UserDefinedDataTypes).OfType<UserDefinedDataType>().ToArray<UserDefinedDataType>();
				if (dataTypes.Any<UserDefinedDataType>())
				{
					if (!scriptDatabaseContext)
					{
						SqlServerScripter.Log.Debug("{0}. Scripting database context... Database: \"{1}\"", (object) nameof (ScriptUserDefinedTypes), (object) database);
						SqlServerScripter.Append(file, SqlServerScripter.GetDatabaseContextStatement(database));
						scriptDatabaseContext = true;
					}
					foreach (UserDefinedDataType userDefinedDataType in dataTypes)
					{
						SqlServerScripter.Log.Debug("{0}. Scripting user defined data type... Type: \"{1}\"", (object) nameof (ScriptUserDefinedTypes), (object) userDefinedDataType);
						SqlServerScripter.Append(file, scripter.EnumScript(new SqlSmoObject[] { userDefinedDataType }).AddEvery<string>("GO"));
					}
				}
				SqlServerScripter.Log.Debug("{0}. Fetching user defined table types...", (object) nameof (ScriptUserDefinedTypes));
				UserDefinedTableType[] tableTypes = (database.UserDefinedTableTypes).OfType<UserDefinedTableType>().ToArray<UserDefinedTableType>();
				if (tableTypes.Any<UserDefinedTableType>())
				{
					if (!scriptDatabaseContext)
					{
						SqlServerScripter.Log.Debug("{0}. Scripting database context... Database: \"{1}\"", (object) nameof (ScriptUserDefinedTypes), (object) database);
						SqlServerScripter.Append(file, SqlServerScripter.GetDatabaseContextStatement(database));
					}
					foreach (UserDefinedTableType userDefinedTableType in tableTypes)
					{
						SqlServerScripter.Log.Debug("{0}. Scripting user defined table type... Type: \"{1}\"", (object) nameof (ScriptUserDefinedTypes), (object) userDefinedTableType);
						SqlServerScripter.Append(file, scripter.EnumScript(new SqlSmoObject[] { userDefinedTableType }).AddEvery<string>("GO"));
					}
				}
			}
			catch (Exception ex)
			{
				SqlServerScripter.Log.Error(ex, nameof (ScriptUserDefinedTypes));
				throw;
			}
			finally
			{
				scripter.Options = options;
			}
			SqlServerScripter.Log.Debug("{0}. Return", (object) nameof (ScriptUserDefinedTypes));
		}

		/// <summary>
		/// Scripts non-system assemblies with batch terminators and optional permissions only; no
		/// headers or extended properties are requested for this section.
		/// </summary>
		private static void ScriptAssemblies(
			Server server,
			Database database,
			FileInfo file,
			Scripter scripter,
			JobRunInfo runInfo,
			ScriptingBackupOption scriptOptions)
		{
			SqlServerScripter.Log.Debug("{0}. Server: \"{1}\"; Database: \"{2}\"; FilePath: \"{3}\"", (object) nameof (ScriptAssemblies), (object) server, (object) database, (object) file.FullName);
			ScriptingOptions options = scripter.Options;
			try
			{
				runInfo.Logger.LogDebug("Job_ScriptDatabaseItems", "Database", database.Name, "DatabaseItemTypes", Strings.Db_DatabaseAssemblies);
				ScriptingOptions scriptingOptions = new ScriptingOptions();
				scriptingOptions.ScriptBatchTerminator = true;
				scriptingOptions.NoCommandTerminator = false;
				scriptingOptions.Permissions = scriptOptions?.ScriptPermissions ?? true;
				scripter.Options = scriptingOptions;
				SqlServerScripter.Log.Debug("{0}. Fetching assemblies...", (object) nameof (ScriptAssemblies));
				SqlAssembly[] assemblies = (database.Assemblies).OfType<SqlAssembly>().Where<SqlAssembly>(x => !x.IsSystemObject).ToArray<SqlAssembly>();
				if (assemblies.Any<SqlAssembly>())
				{
					SqlServerScripter.Log.Debug("{0}. Scripting database context... Database: \"{1}\"", (object) nameof (ScriptAssemblies), (object) database);
					SqlServerScripter.Append(file, SqlServerScripter.GetDatabaseContextStatement(database));
					foreach (SqlAssembly sqlAssembly in assemblies)
					{
						SqlServerScripter.Log.Debug("{0}. Scripting assembly... Assembly: \"{1}\"", (object) nameof (ScriptAssemblies), (object) sqlAssembly);
						SqlServerScripter.Append(file, scripter.EnumScript(new SqlSmoObject[] { sqlAssembly }).AddEvery<string>("GO"));
					}
				}
			}
			catch (Exception ex)
			{
				SqlServerScripter.Log.Error(ex, nameof (ScriptAssemblies));
				throw;
			}
			finally
			{
				scripter.Options = options;
			}
			SqlServerScripter.Log.Debug("{0}. Return", (object) nameof (ScriptAssemblies));
		}

		/// <summary>
		/// Scripts every user-defined aggregate after a USE block, with optional permissions;
		/// aggregates are not filtered by IsSystemObject.
		/// </summary>
		private static void ScriptUserDefinedAggregates(
			Server server,
			Database database,
			FileInfo file,
			Scripter scripter,
			JobRunInfo runInfo,
			ScriptingBackupOption scriptOptions)
		{
			SqlServerScripter.Log.Debug("{0}. Server: \"{1}\"; Database: \"{2}\"; FilePath: \"{3}\"", (object) nameof (ScriptUserDefinedAggregates), (object) server, (object) database, (object) file.FullName);
			ScriptingOptions options = scripter.Options;
			try
			{
				runInfo.Logger.LogDebug("Job_ScriptDatabaseItems", "Database", database.Name, "DatabaseItemTypes", Strings.Db_DatabaseAggregates);
				ScriptingOptions scriptingOptions = new ScriptingOptions();
				scriptingOptions.ScriptBatchTerminator = true;
				scriptingOptions.NoCommandTerminator = false;
				scriptingOptions.Permissions = scriptOptions?.ScriptPermissions ?? true;
				scripter.Options = scriptingOptions;
				SqlServerScripter.Log.Debug("{0}. Fetching user defined aggregates...", (object) nameof (ScriptUserDefinedAggregates));
				UserDefinedAggregate[] aggregates = (database.UserDefinedAggregates).OfType<UserDefinedAggregate>().ToArray<UserDefinedAggregate>();
				if (aggregates.Any<UserDefinedAggregate>())
				{
					SqlServerScripter.Log.Debug("{0}. Scripting database context... Database: \"{1}\"", (object) nameof (ScriptUserDefinedAggregates), (object) database);
					SqlServerScripter.Append(file, SqlServerScripter.GetDatabaseContextStatement(database));
					foreach (UserDefinedAggregate userDefinedAggregate in aggregates)
					{
						SqlServerScripter.Log.Debug("{0}. Scripting user defined aggregate... Aggregate: \"{1}\"", (object) nameof (ScriptUserDefinedAggregates), (object) userDefinedAggregate);
						SqlServerScripter.Append(file, scripter.EnumScript(new SqlSmoObject[] { userDefinedAggregate }).AddEvery<string>("GO"));
					}
				}
			}
			catch (Exception ex)
			{
				SqlServerScripter.Log.Error(ex, nameof (ScriptUserDefinedAggregates));
				throw;
			}
			finally
			{
				scripter.Options = options;
			}
			SqlServerScripter.Log.Debug("{0}. Return", (object) nameof (ScriptUserDefinedAggregates));
		}

		/// <summary>
		/// First pass over non-inline functions and non-system procedures. DdlHeaderOnly makes SMO
		/// emit only the CREATE header, so each function header gets a stub body appended to form a
		/// complete statement. ScriptExecBodies later drops each object and creates it again in
		/// full, so tables, views and inline functions scripted in between can refer to these
		/// names.
		/// </summary>
		private static void ScriptExecHeaders(
			Server server,
			Database database,
			FileInfo file,
			Scripter scripter,
			JobRunInfo runInfo)
		{
			SqlServerScripter.Log.Debug("{0}. Server: \"{1}\"; Database: \"{2}\"; FilePath: \"{3}\"", (object) nameof (ScriptExecHeaders), (object) server, (object) database, (object) file.FullName);
			ScriptingOptions options = scripter.Options;
			try
			{
				runInfo.Logger.LogDebug("Job_ScriptDatabaseItems", "Database", database.Name, "DatabaseItemTypes", string.Format(Strings.Db_DatabaseItemDefinitions1, (object) string.Format(Strings.Ws_And2, (object) Strings.Db_DatabaseFunctions, (object) Strings.Db_DatabaseProcedures)));
				ScriptingOptions scriptingOptions = new ScriptingOptions();
				scriptingOptions.ScriptBatchTerminator = true;
				scriptingOptions.NoCommandTerminator = false;
				scriptingOptions.DdlHeaderOnly = true;
				scripter.Options = scriptingOptions;
				bool scriptDatabaseContext = false;
				// Separator array for the Split calls in the two lambdas below; empty pieces are
				// dropped.
				string[] nl = new[]
				{
					Environment.NewLine
				};
				// Scalar stub: BEGIN, RETURN NULL;, END and GO on four lines, so the header
				// compiles as a function that returns NULL and the batch ends.
				string udfScalarBody = "BEGIN" + Environment.NewLine + "RETURN NULL;" + Environment.NewLine + "END" + Environment.NewLine + "GO";
				// The stub body is added only after a script fragment that contains a CREATE
				// FUNCTION line. Any other fragment, such as a SET statement, gets a GO, so it
				// runs in its own batch as in other sections.
				Func<string, string> udfScalar = line => !line.Split(nl, StringSplitOptions.RemoveEmptyEntries).Any<string>(x => x.StartsWith("CREATE FUNCTION", StringComparison.CurrentCultureIgnoreCase)) ? "GO" : udfScalarBody;
				// Table stub: a bare RETURN; ends a multi-statement table-valued function, whose
				// header already declares the table it returns.
				string udfTableBody = "BEGIN" + Environment.NewLine + "RETURN;" + Environment.NewLine + "END" + Environment.NewLine + "GO";
				// Same test as udfScalar. Example: a fragment with a line starting CREATE FUNCTION
				// [dbo].[f] is followed by the table stub, while a SET fragment is followed by a
				// plain GO. The match ignores case under the current culture, and a line with
				// spaces before CREATE does not match.
				Func<string, string> udfTable = line => !line.Split(nl, StringSplitOptions.RemoveEmptyEntries).Any<string>(x => x.StartsWith("CREATE FUNCTION", StringComparison.CurrentCultureIgnoreCase)) ? "GO" : udfTableBody;
				SqlServerScripter.Log.Debug("{0}. Fetching user defined functions...", (object) nameof (ScriptExecHeaders));
				// Inline functions are left out here; they go through
				// ScriptViewesAndInlineFunctions together with the views.
				UserDefinedFunction[] udfs = (database.UserDefinedFunctions).OfType<UserDefinedFunction>().Where<UserDefinedFunction>(x => !x.IsSystemObject && x.FunctionType != UserDefinedFunctionType.Inline).ToArray<UserDefinedFunction>();
				if (udfs.Any<UserDefinedFunction>())
				{
					SqlServerScripter.Log.Debug("{0}. Scripting database context... Database: \"{1}\"", (object) nameof (ScriptExecHeaders), (object) database);
					SqlServerScripter.Append(file, SqlServerScripter.GetDatabaseContextStatement(database));
					scriptDatabaseContext = true;
					foreach (UserDefinedFunction userDefinedFunction in udfs)
					{
						SqlServerScripter.Log.Debug("{0}. Scripting user defined function... Function: \"{1}\"; FunctionType: \"{2}\"", (object) nameof (ScriptExecHeaders), (object) userDefinedFunction, (object) userDefinedFunction.FunctionType);
						// Each fragment is paired with the result of udfScalar or udfTable in the switch
						// below, which inserts a stub body where a function was created.
						IEnumerable<string> lines = scripter.EnumScript(new SqlSmoObject[] { userDefinedFunction });
						// Only Scalar and Table functions are written; any other FunctionType
						// produces no output, and continue moves on to the next function.
						switch (userDefinedFunction.FunctionType)
						{
							case UserDefinedFunctionType.Scalar:
								SqlServerScripter.Append(file, lines.AddEvery<string>(udfScalar));
								continue;
							case UserDefinedFunctionType.Table:
								SqlServerScripter.Append(file, lines.AddEvery<string>(udfTable));
								continue;
							default:
								continue;
						}
					}
				}
				SqlServerScripter.Log.Debug("{0}. Fetching stored procedures...", (object) nameof (ScriptExecHeaders));
				// Procedure headers get a plain GO after each fragment, with no stub body.
				StoredProcedure[] storedProcedures = (database.StoredProcedures).OfType<StoredProcedure>().Where<StoredProcedure>(x => !x.IsSystemObject).ToArray<StoredProcedure>();
				if (storedProcedures.Any<StoredProcedure>())
				{
					if (!scriptDatabaseContext)
					{
						SqlServerScripter.Log.Debug("{0}. Scripting database context... Database: \"{1}\"", (object) nameof (ScriptExecHeaders), (object) database);
						// The flag is not set here because no later step in this method reads it.
						SqlServerScripter.Append(file, SqlServerScripter.GetDatabaseContextStatement(database));
					}
					foreach (StoredProcedure storedProcedure in storedProcedures)
					{
						SqlServerScripter.Log.Debug("{0}. Scripting stored procedure... Procedure: \"{1}\"", (object) nameof (ScriptExecHeaders), (object) storedProcedure);
						SqlServerScripter.Append(file, scripter.EnumScript(new SqlSmoObject[] { storedProcedure }).AddEvery<string>("GO"));
					}
				}
			}
			catch (Exception ex)
			{
				SqlServerScripter.Log.Error(ex, nameof (ScriptExecHeaders));
				throw;
			}
			finally
			{
				scripter.Options = options;
			}
			SqlServerScripter.Log.Debug("{0}. Return", (object) nameof (ScriptExecHeaders));
		}

		/// <summary>
		/// Scripts non-system views and inline functions together, so one dependency walk can order
		/// their references to each other. Each list falls back to an empty array when its option
		/// is false; with options null both are included. Permissions follow ScriptPermissions.
		/// </summary>
		private static void ScriptViewesAndInlineFunctions(
			Server server,
			Database database,
			FileInfo file,
			Scripter scripter,
			JobRunInfo runInfo,
			ScriptingBackupOption scriptOptions)
		{
			SqlServerScripter.Log.Debug("{0}. Server: \"{1}\"; Database: \"{2}\"; FilePath: \"{3}\"", (object) nameof (ScriptViewesAndInlineFunctions), (object) server, (object) database, (object) file.FullName);
			ScriptingOptions options = scripter.Options;
			try
			{
				runInfo.Logger.LogDebug("Job_ScriptDatabaseItems", "Database", database.Name, "DatabaseItemTypes", string.Format(Strings.Ws_And2, (object) Strings.Db_DatabaseViews, (object) Strings.Db_DatabaseInlineFunctions));
				ScriptingOptions scriptingOptions = new ScriptingOptions();
				scriptingOptions.Permissions = scriptOptions?.ScriptPermissions ?? true;
				scriptingOptions.ScriptBatchTerminator = true;
				scriptingOptions.NoCommandTerminator = false;
				scripter.Options = scriptingOptions;
				IEnumerable<View> views;
				if (scriptOptions?.ScriptViews ?? true)
				{
					SqlServerScripter.Log.Debug("{0}. Fetching viewes...", (object) nameof (ScriptViewesAndInlineFunctions));
					views = (database.Views).OfType<View>().Where<View>(x => !x.IsSystemObject);
				}
				else
					views = new View[0];
				IEnumerable<UserDefinedFunction> iufs;
				if (scriptOptions?.ScriptUserDefinedFunctionsAndProcedures ?? true)
				{
					SqlServerScripter.Log.Debug("{0}. Fetching inline functions...", (object) nameof (ScriptViewesAndInlineFunctions));
					iufs = (database.UserDefinedFunctions).OfType<UserDefinedFunction>().Where<UserDefinedFunction>(x => x.FunctionType == UserDefinedFunctionType.Inline && !x.IsSystemObject);
				}
				else
					iufs = new UserDefinedFunction[0];
				// Views come first in this array, but the written order is decided by
				// ScriptWithDependencies, not by this array.
				SqlSmoObject[] items = views.Cast<SqlSmoObject>().Concat<SqlSmoObject>(iufs).ToArray<SqlSmoObject>();
				if (items.Any<SqlSmoObject>())
				{
					SqlServerScripter.Log.Debug("{0}. Scripting database context... Database: \"{1}\"", (object) nameof (ScriptViewesAndInlineFunctions), (object) database);
					SqlServerScripter.Append(file, SqlServerScripter.GetDatabaseContextStatement(database));
					// The filter passes only Urns whose Value equals that of an object in items,
					// so objects that the walk reaches but that belong to other sections are not
					// scripted again here. The comparison is an exact string match on Urn.Value.
					SqlServerScripter.ScriptWithDependencies(scripter, items, file, x => items.Any<SqlSmoObject>(x1 => x1.Urn.Value == x.Value));
				}
			}
			catch (Exception ex)
			{
				SqlServerScripter.Log.Error(ex, nameof (ScriptViewesAndInlineFunctions));
				throw;
			}
			finally
			{
				scripter.Options = options;
			}
			SqlServerScripter.Log.Debug("{0}. Return", (object) nameof (ScriptViewesAndInlineFunctions));
		}

		/// <summary>
		/// Asks the Scripter for a dependency tree over smoObjects, walks it into a flat list of
		/// nodes and scripts each Urn that allowScript accepts, one EnumScript call per Urn with GO
		/// after every fragment. The Options the caller set on the Scripter apply to every object.
		/// An empty array returns without touching the Scripter.
		/// </summary>
		private static void ScriptWithDependencies(
			Scripter scripter,
			SqlSmoObject[] smoObjects,
			FileInfo file,
			Func<Urn, bool> allowScript)
		{
			SqlServerScripter.Log.Debug("ScriptWithDependencies");
			if (smoObjects.Length > 0)
			{
				try
				{
					SqlServerScripter.Log.Debug("{0}. Discovering dependencies... ", (object) nameof (ScriptWithDependencies));
					// The tree is built with DependencyType.Children; WalkDependencies then
					// flattens it into the node order that decides the write order.
					DependencyTree treeRoot = scripter.DiscoverDependencies(smoObjects, DependencyType.Children);
					SqlServerScripter.Log.Debug("{0}. Walk dependencies... ", (object) nameof (ScriptWithDependencies));
					foreach (Urn urn in scripter.WalkDependencies(treeRoot).Select<DependencyCollectionNode, Urn>(x => x.Urn).Where<Urn>(allowScript))
					{
						SqlServerScripter.Log.Debug("{0}. Scripting object... Urn: \"{1}\"", (object) nameof (ScriptWithDependencies), (object) urn);
						SqlServerScripter.Append(file, scripter.EnumScript(new Urn[] { urn }).AddEvery<string>("GO"));
					}
				}
				catch (Exception ex)
				{
					SqlServerScripter.Log.Error(ex, nameof (ScriptWithDependencies));
					throw;
				}
			}
			SqlServerScripter.Log.Debug("{0}. Return", (object) nameof (ScriptWithDependencies));
		}

		/// <summary>
		/// Second pass over the objects of ScriptExecHeaders. For each non-inline, non-system
		/// function and then each non-system procedure it writes a DROP of the stub and the full
		/// CREATE script, with optional permissions. Because AddEvery puts GO after every string,
		/// the DROP runs in its own batch before the CREATE. Example for procedure dbo.p: DROP
		/// PROCEDURE [dbo].[p], GO, the CREATE text, GO.
		/// </summary>
		private static void ScriptExecBodies(
			Server server,
			Database database,
			FileInfo file,
			Scripter scripter,
			JobRunInfo runInfo,
			ScriptingBackupOption scriptOptions)
		{
			SqlServerScripter.Log.Debug("{0}. Server: \"{1}\"; Database: \"{2}\"; FilePath: \"{3}\"", (object) nameof (ScriptExecBodies), (object) server, (object) database, (object) file.FullName);
			ScriptingOptions options = scripter.Options;
			try
			{
				runInfo.Logger.LogDebug("Job_ScriptDatabaseItems", "Database", database.Name, "DatabaseItemTypes", string.Format(Strings.Ws_And2, (object) Strings.Db_DatabaseFunctions, (object) Strings.Db_DatabaseProcedures));
				ScriptingOptions scriptingOptions = new ScriptingOptions();
				scriptingOptions.ScriptBatchTerminator = true;
				scriptingOptions.NoCommandTerminator = false;
				scriptingOptions.Permissions = scriptOptions?.ScriptPermissions ?? true;
				scripter.Options = scriptingOptions;
				bool scriptDatabaseContext = false;
				SqlServerScripter.Log.Debug("{0}. Fetching user defined functions...", (object) nameof (ScriptExecBodies));
				// Same filter as in ScriptExecHeaders, so each DROP matches a stub written by that
				// pass when both sections run.
				UserDefinedFunction[] udfs = (database.UserDefinedFunctions).OfType<UserDefinedFunction>().Where<UserDefinedFunction>(x => !x.IsSystemObject && x.FunctionType != UserDefinedFunctionType.Inline).ToArray<UserDefinedFunction>();
				if (udfs.Any<UserDefinedFunction>())
				{
					SqlServerScripter.Log.Debug("{0}. Scripting database context... Database: \"{1}\"", (object) nameof (ScriptExecBodies), (object) database);
					SqlServerScripter.Append(file, SqlServerScripter.GetDatabaseContextStatement(database));
					scriptDatabaseContext = true;
					foreach (UserDefinedFunction userDefinedFunction in udfs)
					{
						SqlServerScripter.Log.Debug("{0}. Scripting user defined function... Function: \"{1}\"", (object) nameof (ScriptExecBodies), (object) userDefinedFunction);
						// The DROP text ends with a newline and WriteLine adds another, so a blank
						// line follows it in the file.
						SqlServerScripter.Append(file, new string[1]
						{
							"DROP FUNCTION " + userDefinedFunction.GetFullName() + Environment.NewLine
						}.Concat<string>(scripter.EnumScript(new SqlSmoObject[] { userDefinedFunction })).AddEvery<string>("GO"));
					}
				}
				SqlServerScripter.Log.Debug("{0}. Fetching stored procedures...", (object) nameof (ScriptExecBodies));
				StoredProcedure[] storedProcedures = (database.StoredProcedures).OfType<StoredProcedure>().Where<StoredProcedure>(x => !x.IsSystemObject).ToArray<StoredProcedure>();
				if (storedProcedures.Any<StoredProcedure>())
				{
					if (!scriptDatabaseContext)
					{
						SqlServerScripter.Log.Debug("{0}. Scripting database context... Database: \"{1}\"", (object) nameof (ScriptExecBodies), (object) database);
						SqlServerScripter.Append(file, SqlServerScripter.GetDatabaseContextStatement(database));
					}
					foreach (StoredProcedure storedProcedure in storedProcedures)
					{
						SqlServerScripter.Log.Debug("{0}. Scripting stored procedure... Procedure: \"{1}\"", (object) nameof (ScriptExecBodies), (object) storedProcedure);
						SqlServerScripter.Append(file, new string[1]
						{
							"DROP PROCEDURE " + storedProcedure.GetFullName() + Environment.NewLine
						}.Concat<string>(scripter.EnumScript(new SqlSmoObject[] { storedProcedure })).AddEvery<string>("GO"));
					}
				}
			}
			catch (Exception ex)
			{
				SqlServerScripter.Log.Error(ex, nameof (ScriptExecBodies));
				throw;
			}
			finally
			{
				scripter.Options = options;
			}
			SqlServerScripter.Log.Debug("{0}. Return", (object) nameof (ScriptExecBodies));
		}

		/// <summary>
		/// Scripts every non-system table, schema-qualified, with its primary key, all constraints,
		/// defaults and extended properties, plus optional data and permissions. Index options are
		/// not set here, so ScriptIndexes writes those indexes later, and triggers come from
		/// ScriptTriggers.
		/// </summary>
		private static void ScriptTables(
			Server server,
			Database database,
			FileInfo file,
			Scripter scripter,
			JobRunInfo runInfo,
			ScriptingBackupOption scriptOptions)
		{
			SqlServerScripter.Log.Debug("{0}. Server: \"{1}\"; Database: \"{2}\"; FilePath: \"{3}\"", (object) nameof (ScriptTables), (object) server, (object) database, (object) file.FullName);
			ScriptingOptions options = scripter.Options;
			try
			{
				runInfo.Logger.LogDebug("Job_ScriptDatabaseItems", "Database", database.Name, "DatabaseItemTypes", Strings.Db_DatabaseTables);
				ScriptingOptions scriptingOptions = new ScriptingOptions();
				scriptingOptions.DriPrimaryKey = true;
				scriptingOptions.DriAllConstraints = true;
				// With ScriptData on, the script also holds the table rows as INSERT statements,
				// each followed by GO like any other fragment.
				scriptingOptions.ScriptData = scriptOptions?.ScriptData ?? true;
				// IncludeHeaders is off for tables only; the other sections that set it turn it
				// on.
				scriptingOptions.IncludeHeaders = false;
				scriptingOptions.ScriptBatchTerminator = true;
				scriptingOptions.NoCommandTerminator = false;
				scriptingOptions.Permissions = scriptOptions?.ScriptPermissions ?? true;
				scriptingOptions.ScriptSchema = true;
				scriptingOptions.SchemaQualify = true;
				scriptingOptions.ExtendedProperties = true;
				scriptingOptions.Default = true;
				scripter.Options = scriptingOptions;
				SqlServerScripter.Log.Debug("{0}. Fetching tables...", (object) nameof (ScriptTables));
				Microsoft.SqlServer.Management.Smo.Table[] tables = (database.Tables).OfType<Microsoft.SqlServer.Management.Smo.Table>().Where<Microsoft.SqlServer.Management.Smo.Table>(x => !x.IsSystemObject).ToArray<Microsoft.SqlServer.Management.Smo.Table>();
				if (tables.Any<Microsoft.SqlServer.Management.Smo.Table>())
				{
					SqlServerScripter.Log.Debug("{0}. Scripting database context... Database: \"{1}\"", (object) nameof (ScriptTables), (object) database);
					SqlServerScripter.Append(file, SqlServerScripter.GetDatabaseContextStatement(database));
					foreach (Microsoft.SqlServer.Management.Smo.Table table in tables)
					{
						SqlServerScripter.Log.Debug("{0}. Scripting table... Table: \"{1}\"", (object) nameof (ScriptTables), (object) table);
						SqlServerScripter.Append(file, scripter.EnumScript(new SqlSmoObject[] { table }).AddEvery<string>("GO"));
					}
				}
			}
			catch (Exception ex)
			{
				SqlServerScripter.Log.Error(ex, nameof (ScriptTables));
				throw;
			}
			finally
			{
				scripter.Options = options;
			}
			SqlServerScripter.Log.Debug("{0}. Return", (object) nameof (ScriptTables));
		}

		/// <summary>
		/// Walks non-system tables and scripts their indexes other than primary and unique keys,
		/// with clustered, DRI and full-text index options on. A USE block is written once, before
		/// the first table that has such an index, and tables without one add nothing.
		/// </summary>
		private static void ScriptIndexes(
			Server server,
			Database database,
			FileInfo file,
			Scripter scripter,
			JobRunInfo runInfo)
		{
			SqlServerScripter.Log.Debug("{0}. Server: \"{1}\"; Database: \"{2}\"; FilePath: \"{3}\"", (object) nameof (ScriptIndexes), (object) server, (object) database, (object) file.FullName);
			ScriptingOptions options = scripter.Options;
			try
			{
				runInfo.Logger.LogDebug("Job_ScriptDatabaseItems", "Database", database.Name, "DatabaseItemTypes", Strings.Db_DatabaseIndexes);
				ScriptingOptions scriptingOptions = new ScriptingOptions();
				scriptingOptions.ScriptBatchTerminator = true;
				scriptingOptions.NoCommandTerminator = false;
				scriptingOptions.Indexes = true;
				scriptingOptions.ClusteredIndexes = true;
				scriptingOptions.DriIndexes = true;
				scriptingOptions.FullTextIndexes = true;
				scriptingOptions.PrimaryObject = false;
				scripter.Options = scriptingOptions;
				bool scriptDatabaseContext = false;
				SqlServerScripter.Log.Debug("{0}. Fetching tables...", (object) nameof (ScriptIndexes));
				foreach (Microsoft.SqlServer.Management.Smo.Table table in (database.Tables).OfType<Microsoft.SqlServer.Management.Smo.Table>().Where<Microsoft.SqlServer.Management.Smo.Table>(x => !x.IsSystemObject))
				{
					SqlServerScripter.Log.Debug("{0}. Fetching indexes... Table: \"{1}\"", (object) nameof (ScriptIndexes), (object) table);
					// Primary and unique keys were already scripted with their tables through
					// DriPrimaryKey and DriAllConstraints, so they are skipped to avoid a
					// duplicate constraint.
					Index[] indexes = (table.Indexes).OfType<Index>().Where<Index>(x => x.IndexKeyType != IndexKeyType.DriPrimaryKey && x.IndexKeyType != IndexKeyType.DriUniqueKey).ToArray<Index>();
					if (indexes.Any<Index>())
					{
						if (!scriptDatabaseContext)
						{
							SqlServerScripter.Log.Debug("{0}. Scripting database context... Database: \"{1}\"", (object) nameof (ScriptIndexes), (object) database);
							SqlServerScripter.Append(file, SqlServerScripter.GetDatabaseContextStatement(database));
							scriptDatabaseContext = true;
						}
						foreach (Index index in indexes)
						{
							SqlServerScripter.Log.Debug("{0}. Scripting index... Index: \"{1}\"", (object) nameof (ScriptIndexes), (object) index);
							SqlServerScripter.Append(file, scripter.EnumScript(new SqlSmoObject[] { index }).AddEvery<string>("GO"));
						}
					}
				}
			}
			catch (Exception ex)
			{
				SqlServerScripter.Log.Error(ex, nameof (ScriptIndexes));
				throw;
			}
			finally
			{
				scripter.Options = options;
			}
			SqlServerScripter.Log.Debug("{0}. Return", (object) nameof (ScriptIndexes));
		}

		/// <summary>
		/// Scripts non-system triggers on tables, then on views, then database-level DDL triggers.
		/// One shared USE block is written before the first trigger found. Permissions are not set
		/// in these options.
		/// </summary>
		private static void ScriptTriggers(
			Server server,
			Database database,
			FileInfo file,
			Scripter scripter,
			JobRunInfo runInfo)
		{
			SqlServerScripter.Log.Debug("{0}. Server: \"{1}\"; Database: \"{2}\"; FilePath: \"{3}\"", (object) nameof (ScriptTriggers), (object) server, (object) database, (object) file.FullName);
			ScriptingOptions options = scripter.Options;
			try
			{
				runInfo.Logger.LogDebug("Job_ScriptDatabaseItems", "Database", database.Name, "DatabaseItemTypes", Strings.Db_DatabaseTriggers);
				ScriptingOptions scriptingOptions = new ScriptingOptions();
				scriptingOptions.ScriptBatchTerminator = true;
				scriptingOptions.NoCommandTerminator = false;
				scripter.Options = scriptingOptions;
				bool scriptDatabaseContext = false;
				SqlServerScripter.Log.Debug("{0}. Fetching tables...", (object) nameof (ScriptTriggers));
				// Tables are read again from the database collection; an IsSystemObject filter is
				// applied to both the tables and their triggers.
				foreach (Microsoft.SqlServer.Management.Smo.Table table in (database.Tables).OfType<Microsoft.SqlServer.Management.Smo.Table>().Where<Microsoft.SqlServer.Management.Smo.Table>(x => !x.IsSystemObject))
				{
					SqlServerScripter.Log.Debug("{0}. Fetching triggers... Table: \"{1}\"", (object) nameof (ScriptTriggers), (object) table);
					Microsoft.SqlServer.Management.Smo.Trigger[] triggers = (table.Triggers).OfType<Microsoft.SqlServer.Management.Smo.Trigger>().Where<Microsoft.SqlServer.Management.Smo.Trigger>(x => !x.IsSystemObject).ToArray<Microsoft.SqlServer.Management.Smo.Trigger>();
					if (triggers.Any<Microsoft.SqlServer.Management.Smo.Trigger>())
					{
						if (!scriptDatabaseContext)
						{
							SqlServerScripter.Log.Debug("{0}. Scripting database context... Database: \"{1}\"", (object) nameof (ScriptTriggers), (object) database);
							SqlServerScripter.Append(file, SqlServerScripter.GetDatabaseContextStatement(database));
							scriptDatabaseContext = true;
						}
						foreach (Microsoft.SqlServer.Management.Smo.Trigger trigger in triggers)
						{
							SqlServerScripter.Log.Debug("{0}. Scripting trigger... Trigger: \"{1}\"", (object) nameof (ScriptTriggers), (object) trigger);
							SqlServerScripter.Append(file, scripter.EnumScript(new SqlSmoObject[] { trigger }).AddEvery<string>("GO"));
						}
					}
				}
				SqlServerScripter.Log.Debug("{0}. Fetching viewes...", (object) nameof (ScriptTriggers));
				// Views use the same two filters as the tables above, and the shared flag keeps a
				// USE block from being written twice.
				foreach (View view in (database.Views).OfType<View>().Where<View>(x => !x.IsSystemObject))
				{
					SqlServerScripter.Log.Debug("{0}. Fetching triggers... View: \"{1}\"", (object) nameof (ScriptTriggers), (object) view);
					Microsoft.SqlServer.Management.Smo.Trigger[] triggers = (view.Triggers).OfType<Microsoft.SqlServer.Management.Smo.Trigger>().Where<Microsoft.SqlServer.Management.Smo.Trigger>(x => !x.IsSystemObject).ToArray<Microsoft.SqlServer.Management.Smo.Trigger>();
					if (triggers.Any<Microsoft.SqlServer.Management.Smo.Trigger>())
					{
						if (!scriptDatabaseContext)
						{
							SqlServerScripter.Log.Debug("{0}. Scripting database context... Database: \"{1}\"", (object) nameof (ScriptTriggers), (object) database);
							SqlServerScripter.Append(file, SqlServerScripter.GetDatabaseContextStatement(database));
							scriptDatabaseContext = true;
						}
						foreach (Microsoft.SqlServer.Management.Smo.Trigger trigger in triggers)
						{
							SqlServerScripter.Log.Debug("{0}. Scripting trigger... Trigger: \"{1}\"", (object) nameof (ScriptTriggers), (object) trigger);
							SqlServerScripter.Append(file, scripter.EnumScript(new SqlSmoObject[] { trigger }).AddEvery<string>("GO"));
						}
					}
				}
				// Database-level DDL triggers come last; because of the flag, a USE block is
				// written here only if no table or view trigger was found.
				if ((database.Triggers).OfType<DatabaseDdlTrigger>().Where<DatabaseDdlTrigger>(x => !x.IsSystemObject).Any<DatabaseDdlTrigger>())
				{
					foreach (DatabaseDdlTrigger databaseDdlTrigger in (database.Triggers).OfType<DatabaseDdlTrigger>().Where<DatabaseDdlTrigger>(x => !x.IsSystemObject))
					{
						if (!scriptDatabaseContext)
						{
							SqlServerScripter.Log.Debug("{0}. Scripting database context... Database: \"{1}\"", (object) nameof (ScriptTriggers), (object) database);
							SqlServerScripter.Append(file, SqlServerScripter.GetDatabaseContextStatement(database));
							scriptDatabaseContext = true;
						}
						SqlServerScripter.Log.Debug("{0}. Scripting database trigger... Trigger: \"{1}\"", (object) nameof (ScriptTriggers), (object) databaseDdlTrigger);
						SqlServerScripter.Append(file, scripter.EnumScript(new SqlSmoObject[] { databaseDdlTrigger }).AddEvery<string>("GO"));
					}
				}
			}
			catch (Exception ex)
			{
				SqlServerScripter.Log.Error(ex, nameof (ScriptTriggers));
				throw;
			}
			finally
			{
				scripter.Options = options;
			}
			SqlServerScripter.Log.Debug("{0}. Return", (object) nameof (ScriptTriggers));
		}

		/// <summary>
		/// Scripts every full-text catalog of the database after a USE block, with optional
		/// permissions; catalogs have no IsSystemObject filter.
		/// </summary>
		private static void ScriptFullTextCatalogs(
			Server server,
			Database database,
			FileInfo file,
			Scripter scripter,
			JobRunInfo runInfo,
			ScriptingBackupOption scriptOptions)
		{
			SqlServerScripter.Log.Debug("{0}. Server: \"{1}\"; Database: \"{2}\"; FilePath: \"{3}\"", (object) nameof (ScriptFullTextCatalogs), (object) server, (object) database, (object) file.FullName);
			ScriptingOptions options = scripter.Options;
			try
			{
				runInfo.Logger.LogDebug("Job_ScriptDatabaseItems", "Database", database.Name, "DatabaseItemTypes", Strings.Db_DatabaseFullTextCatalogs);
				ScriptingOptions scriptingOptions = new ScriptingOptions();
				scriptingOptions.ScriptBatchTerminator = true;
				scriptingOptions.NoCommandTerminator = false;
				scriptingOptions.Permissions = scriptOptions?.ScriptPermissions ?? true;
				scriptingOptions.FullTextCatalogs = true;
				scripter.Options = scriptingOptions;
				SqlServerScripter.Log.Debug("{0}. Fetching full text catalogs...", (object) nameof (ScriptFullTextCatalogs));
				FullTextCatalog[] fullTextCatalogs = (database.FullTextCatalogs).OfType<FullTextCatalog>().ToArray<FullTextCatalog>();
				if (fullTextCatalogs.Any<FullTextCatalog>())
				{
					SqlServerScripter.Log.Debug("{0}. Scripting database context... Database: \"{1}\"", (object) nameof (ScriptFullTextCatalogs), (object) database);
					SqlServerScripter.Append(file, SqlServerScripter.GetDatabaseContextStatement(database));
					foreach (FullTextCatalog fullTextCatalog in fullTextCatalogs)
					{
						SqlServerScripter.Log.Debug("{0}. Scripting full text catalog... Catalog: \"{1}\"", (object) nameof (ScriptFullTextCatalogs), (object) fullTextCatalog);
						SqlServerScripter.Append(file, scripter.EnumScript(new SqlSmoObject[] { fullTextCatalog }).AddEvery<string>("GO"));
					}
				}
			}
			catch (Exception ex)
			{
				SqlServerScripter.Log.Error(ex, nameof (ScriptFullTextCatalogs));
				throw;
			}
			finally
			{
				scripter.Options = options;
			}
			SqlServerScripter.Log.Debug("{0}. Return", (object) nameof (ScriptFullTextCatalogs));
		}

		/// <summary>
		/// Scripts every certificate of the database after a USE block, with optional permissions
		/// and PrimaryObject off; certificates have no IsSystemObject filter.
		/// </summary>
		private static void ScriptCertificates(
			Server server,
			Database database,
			FileInfo file,
			Scripter scripter,
			JobRunInfo runInfo,
			ScriptingBackupOption scriptOptions)
		{
			SqlServerScripter.Log.Debug("{0}. Server: \"{1}\"; Database: \"{2}\"; FilePath: \"{3}\"", (object) nameof (ScriptCertificates), (object) server, (object) database, (object) file.FullName);
			ScriptingOptions options = scripter.Options;
			try
			{
				runInfo.Logger.LogDebug("Job_ScriptDatabaseItems", "Database", database.Name, "DatabaseItemTypes", Strings.Db_DatabaseCertificates);
				ScriptingOptions scriptingOptions = new ScriptingOptions();
				scriptingOptions.ScriptBatchTerminator = true;
				scriptingOptions.NoCommandTerminator = false;
				scriptingOptions.Permissions = scriptOptions?.ScriptPermissions ?? true;
				scriptingOptions.PrimaryObject = false;
				scripter.Options = scriptingOptions;
				SqlServerScripter.Log.Debug("{0}. Fetching certificates...", (object) nameof (ScriptCertificates));
				Certificate[] certificates = (database.Certificates).OfType<Certificate>().ToArray<Certificate>();
				if (certificates.Any<Certificate>())
				{
					SqlServerScripter.Log.Debug("{0}. Scripting database context... Database: \"{1}\"", (object) nameof (ScriptCertificates), (object) database);
					SqlServerScripter.Append(file, SqlServerScripter.GetDatabaseContextStatement(database));
					foreach (Certificate certificate in certificates)
					{
						SqlServerScripter.Log.Debug("{0}. Scripting certificate... Certificate: \"{1}\"", (object) nameof (ScriptCertificates), (object) certificate);
						SqlServerScripter.Append(file, scripter.EnumScript(new SqlSmoObject[] { certificate }).AddEvery<string>("GO"));
					}
				}
			}
			catch (Exception ex)
			{
				SqlServerScripter.Log.Error(ex, nameof (ScriptCertificates));
				throw;
			}
			finally
			{
				scripter.Options = options;
			}
			SqlServerScripter.Log.Debug("{0}. Return", (object) nameof (ScriptCertificates));
		}

		/// <summary>
		/// Opens the file for appending, writes each string as a line and closes it again, once per
		/// call. FileMode.Append creates the file when it is missing, as it is after ScriptDatabase
		/// deletes it. The lazy sequences passed in are enumerated here, so scripting errors and
		/// cancellations from the progress handlers surface inside this call, after any earlier
		/// lines are written.
		/// </summary>
		private static void Append(FileInfo file, IEnumerable<string> lines)
		{
			using (FileStream stream = file.Open(FileMode.Append, FileAccess.Write))
			{
				using (StreamWriter writer = new StreamWriter((Stream) stream))
					SqlServerScripter.Append(writer, lines);
			}
		}

		/// <summary>
		/// Yields USE with the bracket-quoted name and then GO, so the batches that follow run in
		/// that database on restore. Example: database Sales yields USE [Sales] and GO.
		/// </summary>
		private static IEnumerable<string> GetDatabaseContextStatement(Database database)
		{
			yield return "USE " + SqlServerScripter.QuoteName(database.Name);
			yield return "GO";
		}

		/// <summary>
		/// Wraps a name in brackets and doubles every closing bracket in it, so a]b becomes [a]]b].
		/// A null name gives [] because concatenating null yields an empty string.
		/// </summary>
		private static string QuoteName(string name)
		{
			return "[" + name?.Replace("]", "]]") + "]";
		}

		/// <summary>
		/// Writes each string with WriteLine; a string that already holds line breaks is written as
		/// it is.
		/// </summary>
		private static void Append(StreamWriter writer, IEnumerable<string> lines)
		{
			foreach (string str in lines)
				writer.WriteLine(str);
		}

		/// <summary>
		/// Lazily yields each element followed by value. Example: a and b with GO give a, GO, b,
		/// GO; an empty input yields nothing, so no stray GO is written.
		/// </summary>
		private static IEnumerable<T> AddEvery<T>(this IEnumerable<T> lines, T value)
		{
			foreach (T t in lines)
			{
				yield return t;
				yield return value;
			}
		}

		/// <summary>
		/// Like the other overload, but the element written after each item is computed from it.
		/// func runs before the item is yielded, so if func throws, that item is never written.
		/// </summary>
		private static IEnumerable<T> AddEvery<T>(
			this IEnumerable<T> lines,
			Func<T, T> func)
		{
			foreach (T t1 in lines)
			{
				T t2 = func.Invoke(t1);
				yield return t1;
				yield return t2;
			}
		}

		/// <summary>
		/// Builds the two-part bracket-quoted name used in the DROP statements. Example: schema dbo
		/// and name p give [dbo].[p].
		/// </summary>
		private static string GetFullName(this ScriptSchemaObjectBase smoObject)
		{
			return SqlServerScripter.QuoteName(smoObject.Schema) + "." + SqlServerScripter.QuoteName(((NamedSmoObject) smoObject).Name);
		}

		/// <summary>
		/// Opens and then closes a connection with the given credentials; a connect failure reaches
		/// the caller after Disconnect has run.
		/// </summary>
		public static void TestConnection(RemoteDatabaseConnectionInfo connectionInfo)
		{
			ServerConnection serverConnection = new ServerConnection(connectionInfo.Server, connectionInfo.UserName, connectionInfo.Password);
			try
			{
				serverConnection.Connect();
			}
			finally
			{
				serverConnection.Disconnect();
			}
		}

		/// <summary>
		/// Removes databaseName from the server if it exists, then executes the file of each backup
		/// point, in array order, as T-SQL. Nothing here creates the database again; that is left
		/// to the statements in the files. Cancellation is checked before every line is handled,
		/// and any failing batch stops the whole restore.
		/// </summary>
		public static void RestoreDatabaseSql(
			RemoteDatabaseConnectionInfo connectionInfo,
			string databaseName,
			bool disconnectApps,
			CancellationToken cancellationToken,
			BackupPoint[] backupPoints)
		{
			SqlServerScripter.Log.Debug("{0}. DatabaseName: \"{1}\"; DisconnectApps: \"{2}\"; SqlServer: \"{3}\"; BackupPointsLength: \"{4}\"", (object) nameof (RestoreDatabaseSql), (object) databaseName, (object) disconnectApps, (object) connectionInfo.Server, (object) backupPoints.Length);
			// All three timeouts are set to RestoreConnectionTimeout; the SqlConnection that
			// executes the batches is built from this connection's string below.
			ServerConnection serverConnection = new ServerConnection(connectionInfo.Server, connectionInfo.UserName, connectionInfo.Password)
			{
				ConnectTimeout = RestoreConnectionTimeout,
				StatementTimeout = RestoreConnectionTimeout,
				LockTimeout = RestoreConnectionTimeout
			};
			try
			{
				Server server = new Server(serverConnection);
				Database database = server.Databases[databaseName];
				if (database != null)
				{
					// With disconnectApps, KillDatabase ends the open connections to the database
					// and drops it; otherwise a plain Drop is tried, which fails while the
					// database is in use.
					if (disconnectApps)
					{
						SqlServerScripter.Log.Debug("{0}. Killing database... Database: \"{1}\"", (object) nameof (RestoreDatabaseSql), (object) ((SqlSmoObject) database).Urn);
						server.KillDatabase(database.Name);
					}
					else
					{
						SqlServerScripter.Log.Debug("{0}. Dropping database... Database: \"{1}\"", (object) nameof (RestoreDatabaseSql), (object) ((SqlSmoObject) database).Urn);
						database.Drop();
					}
				}
				else
					SqlServerScripter.Log.Debug("{0}. Database does not exist. Database: \"{1}\"", (object) nameof (RestoreDatabaseSql), (object) databaseName);
				foreach (BackupPoint backupPoint in backupPoints)
				{
					// A new buffer per backup point, so each file starts with an empty batch; only
					// text that ends at a GO line is sent to the server.
					StringBuilder sb = new StringBuilder();
					// A new SqlConnection is opened for each backup point and disposed when its
					// file is done, so a USE inside one file does not carry over to the next.
					using (SqlConnection connection = new SqlConnection(server.ConnectionContext.ConnectionString))
					{
						SqlServerScripter.Log.Debug("{0}. Connection timeout: {1}", (object) nameof (RestoreDatabaseSql), (object) connection.ConnectionTimeout);
						connection.Open();
						using (StreamReader streamReader = backupPoint.BackupFile.OpenText())
						{
							// The pattern match ends the loop when ReadLine returns null at the
							// end of the file.
							while (streamReader.ReadLine() is string line)
							{
								cancellationToken.ThrowIfCancellationRequested();
								// A line counts as a separator only if it starts with GO and is
								// exactly GO, in any case, once trailing whitespace is trimmed.
								// Example: "GO  " and "go" end a batch, while "GOTO x" and " GO"
								// with a leading space are added to the batch.
								string trimmedLine = line.StartsWith("GO", StringComparison.InvariantCultureIgnoreCase) ? line.TrimEnd() : null;
								if ("GO".Equals(trimmedLine, StringComparison.InvariantCultureIgnoreCase))
								{
									try
									{
										using (SqlCommand sqlCommand = connection.CreateCommand())
										{
											sqlCommand.CommandType = CommandType.Text;
											sqlCommand.CommandText = sb.ToString();
											// Each batch is executed once with ExecuteNonQuery on
											// the open connection; the separator line itself is
											// never sent.
											sqlCommand.ExecuteNonQuery();
										}
									}
									catch (Exception ex)
									{
										// The batch text goes into the message, and the original
										// exception is kept as the inner one, so the outer catch
										// logs both.
										throw new InvalidOperationException(string.Format("Failed to run T-SQL command: {0}", (object) sb), ex);
									}
									// Clearing happens only after the batch ran without error, so
									// the next batch starts empty.
									sb.Clear();
								}
								else
									sb.AppendLine(line);
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				SqlServerScripter.Log.Error(ex, nameof (RestoreDatabaseSql));
				throw;
			}
			finally
			{
				serverConnection.Disconnect();
			}
			SqlServerScripter.Log.Debug("{0}. Return", (object) nameof (RestoreDatabaseSql));
		}

		/// <summary>
		/// Returns the NLog logger for this class; GetCurrentClassLogger is called again on every
		/// access.
		/// </summary>
		private static Logger Log
		{
			get
			{
				return LogManager.GetCurrentClassLogger();
			}
		}
	}
}
