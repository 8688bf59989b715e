/*
 * Abstract base for SSH tunnel connections. Initial stores the tunnel settings and then calls the
 * subclass's Open. Key is built from the remote host and local mapped port. Dispose calls Close
 * only when SshTunnelFactory.GlobalDispose returns true for that key. CheckConflict throws when a
 * request's mapped host, mapped port or user name differs from this tunnel's.
 */
using System;

namespace Tortevik.NET.DorneDex.Job.MySql.Helpers.Ssh
{
    public abstract class SshTunnelBase : ISshTunnelConnection
    {
        protected string _remoteMappedHost = "";
        protected string _remoteHost = "";
        protected string _userName = "";
        protected string _password = "";
        protected uint _sshPort;
        protected uint _remoteMappedPort;
        protected uint _localMappedPort;

        protected abstract void Open();
        protected abstract void Close();

        public string Key => SshHelper.GetKey(_remoteHost, _localMappedPort);

        public void Dispose()
        {
            // Key reads _remoteHost and _localMappedPort, so Initial must have run for the key to
            // match the tunnel.
            if (SshTunnelFactory.GlobalDispose(Key))
                Close();
        }

        public void Initial(
            string remouteMapedHost, string remouteHost, string userName, string password, uint sshPort,
            uint remouteMapedPort, uint localMapedPort)
        {
            _remoteMappedHost = remouteMapedHost;
            _remoteHost = remouteHost;
            _userName = userName;
            _password = password;
            _sshPort = sshPort;
            _remoteMappedPort = remouteMapedPort;
            _localMappedPort = localMapedPort;

            // Open is called last so that subclasses can read every field it needs.
            Open();
        }

        public void CheckConflict(string remouteMappedHost, uint remouteMappedPort, string userName)
        {
            // The remote host and local port are not compared here, since together they make up
            // Key.
            if (remouteMappedHost != _remoteMappedHost || remouteMappedPort != _remoteMappedPort ||
                userName != _userName)
            {
                throw new InvalidOperationException(string.Format(
                    @"SSH conflicts with the opened tunnel ""{0}:{1}:{2} {3}"".", _localMappedPort, _remoteHost,
                    remouteMappedPort, _remoteMappedHost));
            }
        }

        public override string ToString()
        {
            // Only the password length is written out; a null password gives an empty value.
            return
                @"RemoteMappedHost: """ + _remoteMappedHost + @"""; " +
                @"RemouteHost: """ + _remoteHost + @""";" + string.Format(@" UserName: ""{0}""; PasswordLen: ""{1}"";", _userName, _password?.Length) +
                string.Format(
                    @" SshPort: ""{0}""; RemouteMapedPort: ""{1}""; LocalMapedPort: ""{2}""",
                    _sshPort, _remoteMappedPort, _localMappedPort);
        }
    }
}
