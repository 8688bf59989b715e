/*
 * Shared state and lifecycle for tunnel variants. Initial stores the connection settings and then
 * calls the subclass's Open. Key combines remote host and local port so the factory can find the
 * tunnel again. Dispose hands the release to SshTunelFactory and calls Close only when the factory
 * reports that the last holder is gone.
 */
using System;

namespace Tortevik.NET.DorneDex.Job.MySql.Helpers.Ssh
{
    public abstract class SshTunelBase : ISshTunelConnection
    {
        #region Fields
        protected string _remoteMappedHost = "";
        protected string _remoteHost = "";
        protected string _userName = "";
        protected string _password = "";

        protected uint _sshPort;
        protected uint _remoteMappedPort;
        protected uint _localMappedPort;
        #endregion Fields

        protected abstract void Open();
        protected abstract void Close();

        #region Properties
        /// <summary>
        /// Only the remote host and local mapped port form the key, so two requests with the same
        /// host and local port map to one entry even if their remote mapped host differs;
        /// CheckConflict catches that case.
        /// </summary>
        public string Key => SshHelper.GetKey(_remoteHost, _localMappedPort);
        #endregion Properties

        #region methods
        /// <summary>
        /// Releases one use through the factory; Close runs only when the last holder releases it.
        /// </summary>
        public void Dispose()
        {
            if (SshTunelFactory.GlobalDispose(Key))
                Close();
        }

        public void Initial(string remouteMapedHost, string remouteHost, string userName, string password, uint sshPort, uint remouteMapedPort, uint localMapedPort)
        {
            _remoteMappedHost = remouteMapedHost;
            _remoteHost = remouteHost;
            _userName = userName;
            _password = password;
            _sshPort = sshPort;
            _remoteMappedPort = remouteMapedPort;
            _localMappedPort = localMapedPort;

            // Open runs after every field is set, because subclasses read these fields to build
            // the tunnel.
            Open();
        }

        public void CheckConflict(string remouteMappedHost, uint remouteMappedPort, string userName)
        {
            // The SSH port and password are not compared, so a request that differs only in those
            // reuses the open tunnel.
            if (remouteMappedHost != _remoteMappedHost ||
                remouteMappedPort != _remoteMappedPort ||
                userName != _userName)
            {
                throw new InvalidOperationException(
                    $"SSH conflicts with the opened tunnel \"{_localMappedPort}:{_remoteHost}:{remouteMappedPort} {_remoteMappedHost}\".");
            }
        }

        public override string ToString()
        {
            // Used in the factory's debug logs; only the password length is written, not its
            // value.
            return "RemoteMappedHost: \"" + _remoteMappedHost + "\", RemouteHost: \"" + _remoteHost + "\"," +
                   $" UserName: \"{_userName}\", PasswordLen: \"{_password?.Length}\"," +
                   $" SshPort: \"{_sshPort}\", RemouteMapedPort: \"{_remoteMappedPort}\", LocalMapedPort: \"{_localMappedPort}\"";
        }
        #endregion methods
    }
}
