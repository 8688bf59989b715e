/*
 * Runs psql and pg_restore for one PostgreSQL connection on top of CliConnectionHandlerBase. The
 * constructor builds three psql argument templates once: a query with template arguments, a query
 * without them, and a script file. The overridden members fill these templates with string.Format
 * and supply the executable path, environment variables and ProcessStartInfo. When the connection
 * uses SSH, the constructor also creates a tunnel, which Dispose releases. RestorePlain and
 * Restore run their tools directly and throw when the exit code is non-zero.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Net.Tortevik.DorneDex.Job.CliConnection;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Net.Tortevik.DorneDex.Network.SSH;
using Net.Tortevik.DorneDex.Network.SSH.Key;
using Net.Tortevik.DorneDex.Tools;
using Net.Tortevik.DorneDex.Tools.OS;
using NLog;
using DorneDex.Job.PostgreSql.Business.Def;
using DorneDex.Job.PostgreSql.Helper;
using DorneDex.Job.PostgreSql.Helper.CliArgs;
using DorneDex.Job.PostgreSql.Helper.Ext;

namespace DorneDex.Job.PostgreSql.Impl.Connection
{
    public class PostgreSqlCliConnection : CliConnectionHandlerBase
    {
        #region Constants

        public const int DefaultTimeOutSec = 30;

        #endregion

        #region Fields

        private readonly PostgreSqlConnectionInfo _connectionInfo;
        private string _executeCommandWithoutTemplateArgs;
        private string _executeCommandTemplateArgs;
        private string _executeFileTemplateArgs;
        /// <summary>
        /// Null when the connection doesn't use SSH; Dispose releases it and clears it.
        /// </summary>
        private ISshTunnelConnection _sshConnection;

        #endregion

        #region Constructors

        /// <summary>
        /// Throws ArgumentNullException for a null connectionInfo. The templates come from the
        /// builder the factory returns for a null version, and defaultDatabaseName is passed to
        /// each of them.
        /// </summary>
        public PostgreSqlCliConnection(PostgreSqlConnectionInfo connectionInfo, string defaultDatabaseName = "postgres")
        {
            _connectionInfo = connectionInfo ?? throw new System.ArgumentNullException(nameof(connectionInfo));

            var commandLineFactory = PostgreSqlCommandLineFactory.GetInstance(null);

            _executeCommandWithoutTemplateArgs = commandLineFactory.GetPsqlExecuteWithoutTemplate(connectionInfo, defaultDatabaseName);

            _executeCommandTemplateArgs = commandLineFactory.GetPsqlExecuteTemplate(connectionInfo, defaultDatabaseName);

            _executeFileTemplateArgs = commandLineFactory.GetPsqlExecFileTemplate(connectionInfo, defaultDatabaseName);

            if (connectionInfo.UseSsh)
            {
                // The settings pair the local mapped port with the database server's name and
                // port, and carry the SSH password and private key for the chosen authentication
                // method.
                var sshTunnelSettings = new SshTunnelSettings
                                        {
                                            SshHost = connectionInfo.SshHost,
                                            SshPort = (uint)connectionInfo.SshPort,
                                            UserName = connectionInfo.SshUsername,
                                            AuthenticationMethod = connectionInfo.SshAuthenticationMethod,
                                            LocalMappedPort = (uint)connectionInfo.SshMappedPort,
                                            Password = connectionInfo.SshPassword.ToSecureString(),
                                            PrivateKey = SshKeyTools.ToByteArray(connectionInfo.SshPrivateKey),
                                            RemoteHostName = connectionInfo.Server.ReplaceBlockComment(),
                                            RemoteMappedPort = (uint)connectionInfo.Port
                                        };

                _sshConnection = SshTunnelFactory.GetInstanse(sshTunnelSettings);
            }
            else
            {
                _sshConnection = null;
            }
        }

        /// <summary>
        /// A null connectionInfo fails here with NullReferenceException, while DefaultDatabaseName
        /// is read and before the other constructor's check runs.
        /// </summary>
        public PostgreSqlCliConnection(PostgreSqlConnectionInfo connectionInfo)
            : this(connectionInfo, connectionInfo.DefaultDatabaseName)
        {
        }

        #endregion

        #region Properties

        public override IDatabaseConnectionInfo ConnectionInfo => _connectionInfo;
        
        
        public override int ExitTimeOutSec => DefaultTimeOutSec;

        #endregion

        #region [Private] properties

        private static NLog.Logger Log
        {
            get { return NLog.LogManager.GetCurrentClassLogger(); }
        }

        #endregion

        #region [Private] methods

        /// <summary>
        /// Fills the {0} placeholder of the template built in the constructor; the query text is
        /// inserted unchanged.
        /// </summary>
        protected override string GetArgumentUnformatedResult(string query)
        {
            return string.Format(_executeCommandWithoutTemplateArgs, query);
        }

        protected override string GetCliArgumentString(string query)
        {
            return string.Format(_executeCommandTemplateArgs, query);
        }

        /// <summary>
        /// FullName is absolute, so a relative FileInfo has already been resolved against the
        /// current directory.
        /// </summary>
        protected override string GetCliArgumentString(FileInfo fileInfo)
        {
            return string.Format(_executeFileTemplateArgs, fileInfo.FullName);
        }

        /// <summary>
        /// The cast holds because ConnectionInfo always returns the PostgreSqlConnectionInfo given
        /// to the constructor.
        /// </summary>
        protected override string ExePath => PostgreSqlDef.GetPostgreSqlFilePath((PostgreSqlConnectionInfo)ConnectionInfo, PostgreSqlDef.PsqlExe);

        /// <summary>
        /// Built afresh from the connection's current values on every read.
        /// </summary>
        protected override Dictionary<string, string> EnviromentVars => _connectionInfo.GetEnvironmentVariables();

        /// <summary>
        /// Standard input is redirected along with both outputs, and no window or error dialog is
        /// shown.
        /// </summary>
        protected override ProcessStartInfo DoCreateProcessStartInfo(string arguments)
        {
            Log.Debug("{0}. Begin. FileName: \"{1}\"; Arguments.Length: \"{2}\".", nameof(DoCreateProcessStartInfo), ExePath, arguments?.Length);

            var psi = new ProcessStartInfo
                      {
                          FileName = ExePath,
                          Arguments = arguments,
                          CreateNoWindow = true,
                          ErrorDialog = false,
                          RedirectStandardInput = true,
                          RedirectStandardOutput = true,
                          RedirectStandardError = true,
                          UseShellExecute = false,
                          WindowStyle = ProcessWindowStyle.Hidden
                      };

            Log.Debug("{0}. Return: \"{1}\".", nameof(DoCreateProcessStartInfo), psi);
            return psi;
        }

        #endregion

        #region Restore [public]

        /// <summary>
        /// Restores a plain-text dump by running psql with the arguments from GetForRestoreByPlain.
        /// OsUtils.ExecuteCliExe receives the connection's PostgreSQL variables and the
        /// cancellation token. A non-zero exit throws InvalidOperationException carrying the
        /// captured output.
        /// </summary>
        public void RestorePlain(string dbName, string dumpFile, CancellationToken cancellationToken)
        {
            Log.Debug("{0}. Begin. DbName: \"{1}\"; DumpFile: \"{2}\".", nameof(RestorePlain), dbName, dumpFile);

            var connection = (PostgreSqlConnectionInfo)ConnectionInfo;

            var command = PostgreSqlDef.GetPostgreSqlFilePath(connection, PostgreSqlDef.PsqlExe);

            string args = PostgreSqlCommandLineFactory.GetInstance(null).GetForRestoreByPlain(connection, dbName, dumpFile);

            Log.Trace("{0}. Args: \"{1}\".", nameof(RestorePlain), args);

            Dictionary<string, string> postgreSqlEnvironmentVariables = connection.GetEnvironmentVariables();

            int exitCode = OsUtils.ExecuteCliExe(command, args, postgreSqlEnvironmentVariables, out string output, cancellationToken);

            if (exitCode != 0)
            {
                throw new System.InvalidOperationException("pg_restore error: " + output);
            }

            Log.Debug("{0}. Return.", nameof(RestorePlain));
        }

        /// <summary>
        /// Follows the same steps as RestorePlain, but runs the pg_restore executable with the
        /// arguments from GetForRestore and writes no log entries.
        /// </summary>
        public void Restore(string dbName, string dumpFile, CancellationToken cancellationToken)
        {
            PostgreSqlConnectionInfo connection = (PostgreSqlConnectionInfo)ConnectionInfo;

            var command = PostgreSqlDef.GetPostgreSqlFilePath(connection, PostgreSqlDef.PgRestoreExe);

            string args = PostgreSqlCommandLineFactory.GetInstance(null).GetForRestore(connection, dbName, dumpFile);

            Dictionary<string, string> postgreSqlEnvironmentVariables = connection.GetEnvironmentVariables();

            int exitCode = OsUtils.ExecuteCliExe(command, args, postgreSqlEnvironmentVariables, out string output, cancellationToken);
            if (exitCode != 0)
            {
                throw new System.InvalidOperationException("pg_restore error: " + output);
            }
        }

        #endregion

        #region IDisposable

        /// <summary>
        /// The base is disposed first, then the SSH tunnel if there is one. Clearing the field
        /// makes a second Dispose skip the tunnel.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            _sshConnection?.Dispose();
            _sshConnection = null;
        }

        #endregion
    }
}
