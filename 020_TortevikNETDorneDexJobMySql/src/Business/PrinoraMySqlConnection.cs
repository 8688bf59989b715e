/*
 * Pairs a MySQL CLI connection handler with an optional SSH tunnel so that both are released
 * together. UseSsh is true only when a tunnel was passed in, and Dispose closes the handler before
 * the tunnel.
 */
using System;
using Net.Tortevik.DorneDex.Network.SSH;
using Tortevik.NET.DorneDex.Job.MySql.impl.Connection;

namespace Tortevik.NET.DorneDex.Job.MySql.Business
{
    public class PrinoraMySqlConnection : IDisposable
    {
        private readonly ISshTunnelConnection _sshTunnel;

        public PrinoraMySqlConnection(MySqlCliConnectionHandler mySqlCliConnectionHandler, ISshTunnelConnection sshTunnel = null)
        {
            _sshTunnel = sshTunnel;
            MySqlCliConnectionHandler = mySqlCliConnectionHandler;
        }

        public bool UseSsh => _sshTunnel != null;

        public MySqlCliConnectionHandler MySqlCliConnectionHandler { get; }

        public void Dispose()
        {
            MySqlCliConnectionHandler?.Dispose();
            _sshTunnel?.Dispose();
        }
    }
}
