/*
 * Contract for a shared SSH tunnel: Initial stores settings and opens it, CheckConflict refuses
 * reuse under other settings, and Key identifies it.
 */
using System;

namespace Tortevik.NET.DorneDex.Job.MySql.Helpers.Ssh
{
    public interface ISshTunelConnection : IDisposable
    {
        string Key { get; }
        void CheckConflict(string remouteMappedHost, uint remouteMappedPort, string userName);
        void Initial(string remouteMapedHost, string remouteHost, string userName, string password, uint sshPort,
            uint remouteMapedPort, uint localMapedPort);
    }
}
