/*
 * Tunnel variant that opens and closes its forward through SshHelper's plink routines, keeping the
 * process that the open call returns so Close can end and dispose it.
 */
using System;
using System.Diagnostics;

namespace Tortevik.NET.DorneDex.Job.MySql.Helpers.Ssh
{
    public class PlinkSshTunel : SshTunelBase
    {
        private readonly string _plinkPath;

        /// <summary>
        /// Set by Open through the out parameter; it stays null if Close runs on a tunnel that
        /// never opened.
        /// </summary>
        private Process plinkProcess;

        public PlinkSshTunel(string plinkPath)
        {
            _plinkPath = plinkPath;
        }

        protected override void Open()
        {
            SshHelper.OpenSshTunelByPlink(_plinkPath,
                                          _remoteMappedHost,
                                          _remoteHost,
                                          _userName,
                                          _password,
                                          _sshPort,
                                          _remoteMappedPort,
                                          _localMappedPort,
                                          out plinkProcess);
        }

        protected override void Close()
        {
            try
            {
                SshHelper.CloseSshTunelByPlink(plinkProcess);
            }
            catch (Exception e)
            {
                // Errors while closing are logged instead of thrown, because Close runs from
                // Dispose.
                Log.Error(e, nameof(Close));
            }
            finally
            {
                // Disposed even when closing failed; the null check covers a tunnel whose Open
                // never assigned a process.
                plinkProcess?.Dispose();
            }
        }

        private static NLog.Logger Log => NLog.LogManager.GetCurrentClassLogger();
    }
}
