/*
 * Forwards the port in-process with the Rebex SSH library. It keeps the session and tunnel objects
 * that SshHelper returns through out parameters, and Close passes them back to be disconnected and
 * disposed.
 */
using NLog;

namespace Tortevik.NET.DorneDex.Job.MySql.Helpers.Ssh
{
    public class RebexSshConnection : SshTunnelBase
    {
        Rebex.Net.Ssh _ssh;
        Rebex.Net.SshTunnel _sshTunnel;

        protected override void Open()
        {
            var log = Log;

            log.Debug($"{{0}}. Open tunnel: \"{{1}}\"", nameof(Open), ToString());
            SshHelper.OpenSshTunelByRebex(
                _remoteMappedHost, _remoteHost, _userName, _password, _sshPort, _remoteMappedPort, _localMappedPort,
                out _ssh, out _sshTunnel);

            log.Debug($"{{0}}. Return", "Open");
        }

        protected override void Close()
        {
            var log = Log;

            log.Debug($"{{0}}. Close tunnel: \"{{1}}\"", nameof(Close), ToString());

            SshHelper.CloseSshTunel(_ssh, _sshTunnel);
            // Nulling the fields makes a second Close pass nulls, which the helper's
            // null-conditional calls skip.
            _ssh = null;
            _sshTunnel = null;

            log.Debug($"{{0}}. Return", nameof(Close));
        }

        static Logger Log => LogManager.GetCurrentClassLogger();
    }
}
