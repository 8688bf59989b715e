/*
 * Opens a password-authenticated SSH session and a local port forward through it, handing both to
 * the caller; on failure, releases what was created and rethrows.
 */
using Rebex.Net;
using System;

namespace Tortevik.NET.DorneDex.Job.MySql.Helpers
{
    public static class SshHelper
    {
        public static void OpenSshTunel(string host, string userName, string userPassword, uint sshPort, uint localMappedSshPort, uint localPort, out Rebex.Net.Ssh ssh, out SshTunnel sshTunnel)
        {
            // Cleared first so the catch block can null-check whichever objects were created
            // before the failure.
            ssh = null;
            sshTunnel = null;
            try
            {
                ssh = new Rebex.Net.Ssh();
                ssh.FingerprintCheck += (sender, args) => { args.Accept = true; };

                ssh.Connect(host, (int)sshPort);

                ssh.Login(userName, userPassword);

                // Connections to localPort on this machine are carried over the session to host at
                // localMappedSshPort.
                sshTunnel = ssh.StartOutgoingTunnel("localhost", (int)localPort, host, (int)localMappedSshPort);
            }
            catch (Exception)
            {
                ssh?.Dispose();
                sshTunnel?.Close();
                ((IDisposable)sshTunnel)?.Dispose();
                throw;
            }
        }
    }
}
