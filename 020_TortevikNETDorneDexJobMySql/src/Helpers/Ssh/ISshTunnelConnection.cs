/*
 * Contract for a tunnel that the factory shares: Initial stores its endpoint settings, and
 * CheckConflict is called before an existing tunnel is reused.
 */
using System;

namespace Tortevik.NET.DorneDex.Job.MySql.Helpers.Ssh
{
    public interface ISshTunnelConnection : ISshTunelConnection
    {
        string Key { get; }
        void CheckConflict(string remouteMappedHost, uint remouteMappedPort, string userName);
        void Initial(string remouteMapedHost, string remouteHost, string userName, string password,
            uint sshPort, uint remouteMapedPort, uint localMapedPort);
    }
}
