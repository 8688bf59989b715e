/*
 * Keeps one shared tunnel per remote host and local port, with a use count, behind a single lock.
 * GetInstanse reuses an existing entry after a conflict check and increments its count. Otherwise
 * it builds a Rebex or plink tunnel as chosen by the GetSshTunel delegate, initializes it and
 * stores it with count 1. GlobalDispose decrements the count and removes the entry at zero.
 * GetSshTunel must be set before the first new tunnel is needed.
 */
using System;
using System.Collections.Generic;
using NLog;

namespace Tortevik.NET.DorneDex.Job.MySql.Helpers.Ssh
{


    public static class SshTunnelFactory
    {
        /// <summary>
        /// Invoked under the lock for each new tunnel; if it is still null, that call throws a
        /// NullReferenceException.
        /// </summary>
        public static Func<SshTunnelType> GetSshTunel { get; set; } = null;
        /// <summary>
        /// Passed to each new PlinkSshTunnel; when empty, the helper runs plink by its bare name.
        /// </summary>
        public static string PlinkPath = string.Empty;

        static Logger Log => LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Process-wide; both public methods read and change it only while holding SyncRoot.
        /// </summary>
        private static readonly Dictionary<string, SshConectionCounter> AllTunnels = new Dictionary<string, SshConectionCounter>();
        private static readonly object SyncRoot = new object();

        /// <summary>
        /// Creates new instance of ssh tunnel or return exists.
        /// </summary>
        public static ISshTunnelConnection GetInstanse(
            string remoteMappedHost, string remoteHost, string userName, string password, uint sshPort,
            uint localMappedPort, uint remoteMappedPort)
        {
            var log = Log;

            log.Debug($"{{0}}. RemoteMappedHost: \"{{1}}\"; RemoteHost: \"{{2}}\"; UserName: \"{{3}}\"; " +
                      $"Password.Length: \"{{4}}\"" +
                      $"SshPort: \"{{5}}\"; LocalMappedPort: \"{{6}}\"; RemoteMappedPort: \"{{7}}\"",
                "GetInstanse", remoteMappedHost, remoteHost, userName, password?.Length, sshPort, localMappedPort,
                remoteMappedPort);
            
            // Lookup, creation, Initial and insertion all run under one lock, so concurrent
            // callers with the same key end up with a single tunnel. Callers for other keys wait
            // as well.
            lock (SyncRoot)
            {
                var sshTunnels = AllTunnels;
                // The key is built from the remote host and local port only; the mapped host,
                // mapped port and user are passed to CheckConflict instead.
                var sshKey = SshHelper.GetKey(remoteHost, localMappedPort);

                log.Debug($"{{0}}. SshKey: \"{{1}}\"", "GetInstanse", sshKey);

                if (sshTunnels.ContainsKey(sshKey))
                {
                    var sshConectionCounter = sshTunnels[sshKey];

                    log.Debug($"{{0}}. Checking conflict...", "GetInstanse");
                    // If CheckConflict throws, the count is not incremented and the exception
                    // reaches the caller.
                    sshConectionCounter.SshConnection.CheckConflict(remoteMappedHost, remoteMappedPort, userName);

                    // Count is a ushort, so it wraps to zero after 65 535.
                    sshConectionCounter.Count++;
                    log.Debug($"{{0}}. Incremental. Current couter: \"{{1}}\"", "GetInstanse",
                        sshConectionCounter.Count);

                    var sshTunneltemp = sshConectionCounter.SshConnection;
                    
                    log.Debug($"{{0}}. Connection exists. \"{{1}}\"", "GetInstanse", sshTunneltemp.ToString());
                    log.Debug($"{{0}}. Return: \"{{1}}\"", "GetInstanse", sshTunneltemp);
                    return sshTunneltemp;
                }

                log.Debug($"{{0}}. Use exists tunnel...", "GetInstanse");

                ISshTunnelConnection newSshTunnel;

                // Any value other than Plink, including Rebex, falls through to a Rebex tunnel.
                var type = GetSshTunel();
                switch (type)
                {
                    case SshTunnelType.Rebex:
                        log.Debug($"{{0}}. Create rebex tunnel", "GetInstanse");
                        newSshTunnel = new RebexSshConnection();
                        break;
                    case SshTunnelType.Plink:
                        log.Debug($"{{0}}. Create plink tunel", "GetInstanse");
                        newSshTunnel = new PlinkSshTunnel(PlinkPath);
                        break;
                    default:
                        log.Debug($"{{0}}. Create rebex tunnel", "GetInstanse");
                        newSshTunnel = new RebexSshConnection();
                        break;
                }

                log.Debug($"{{0}}. Initializing tunnel", "GetInstanse");
                // Note the argument order: remoteMappedPort comes before localMappedPort. If
                // Initial throws, nothing is stored, so the next call creates a fresh tunnel.
                newSshTunnel.Initial(remoteMappedHost, remoteHost, userName, password, sshPort, remoteMappedPort, localMappedPort);

                log.Debug($"{{0}}. Adding tunnel", "GetInstanse");
                // Add cannot collide, because the key was checked under this same lock.
                sshTunnels.Add(sshKey, new SshConectionCounter(newSshTunnel, 1));

                log.Debug($"{{0}}. Return: \"{{1}}\"", "GetInstanse", newSshTunnel);
                return newSshTunnel;
            }
        }

        /// <summary>
        /// Global shared dispose.
        /// </summary>
        public static bool GlobalDispose(string key)
        {
            var log = Log;

            log.Debug($"{{0}}. Key: \"{{1}}\"", nameof(GlobalDispose), key);

            // Returns true only for the call that takes the count to zero or below and removes the
            // entry. For example, with count 2 the first call leaves 1 and returns false, and the
            // second removes the entry and returns true. The tunnel itself is not closed here, and
            // an unknown key returns false.
            lock (SyncRoot)
            {
                var allConnections = AllTunnels;

                if (allConnections.ContainsKey(key))
                {
                    var counter = allConnections[key];
                    counter.Count--;

                    if (counter.Count <= 0)
                    {
                        allConnections.Remove(key);
                        return true;
                    }
                }
                else
                {
                    log.Debug($"{{0}}. Key: \"{{1}}\"", nameof(GlobalDispose), key);
                }
            }

            log.Debug($"{{0}}. Return", nameof(GlobalDispose));

            return false;
        }

        /// <summary>
        /// Pairs a shared tunnel with the number of GetInstanse callers still holding it.
        /// </summary>
        private class SshConectionCounter
        {
            public readonly ISshTunnelConnection SshConnection;

            public SshConectionCounter(ISshTunnelConnection sshTunel, ushort count)
            {
                SshConnection = sshTunel;
                Count = count;
            }

            public ushort Count { get; set; }
        }
    }
}
