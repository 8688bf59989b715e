/*
 * Forwards the port through an external plink process. Open gets the process from SshHelper
 * through an out parameter and keeps it. Close kills and disposes that process, and a failure
 * during close is logged instead of rethrown.
 */
using NLog;
using System;

namespace Tortevik.NET.DorneDex.Job.MySql.Helpers.Ssh
{
    public class PlinkSshTunnel : SshTunnelBase
    {
        private readonly string _plinkPath;
        /// <summary>
        /// Set by Open even when opening fails; in that case SshHelper has already disposed the
        /// process before rethrowing.
        /// </summary>
        private System.Diagnostics.Process plinkProcess;

        public PlinkSshTunnel(string plinkPath)
        {
            _plinkPath = plinkPath;
        }


        protected override void Open()
        {
            SshHelper.OpenSshTunelByPlink(
                _plinkPath, _remoteMappedHost, _remoteHost, _userName, _password, _sshPort, _remoteMappedPort, _localMappedPort, out plinkProcess);
        }

        protected override void Close()
        {
            try
            {
                SshHelper.CloseSshTunelByPlink(plinkProcess);
            }
            catch (Exception e)
            {
                Log.Error(e, nameof(Close));
            }
            finally
            {
                plinkProcess?.Dispose();
            }
        }

        static Logger Log => LogManager.GetCurrentClassLogger();
    }
}
