/*
 * Process-wide registry that shares one tunnel per key among callers through a reference count.
 * GetInstanse either reuses a registered tunnel after a conflict check and raises its count, or
 * picks an implementation through GetSshTunel, opens it with Initial and registers it with a count
 * of one. GlobalDispose, called from each tunnel's Dispose, lowers the count and removes the entry
 * at zero so that tunnel closes itself. Both methods work under the same lock. GetSshTunel, and
 * PlinkPath for plink tunnels, must be set before the first new tunnel is created.
 */
using System;
using System.Collections.Generic;

namespace Tortevik.NET.DorneDex.Job.MySql.Helpers.Ssh
{
    public static class SshTunelFactory
    {
        /// <summary>
        /// Pairs a tunnel with the number of callers currently holding it.
        /// </summary>
        private class SshConectionCounter
        {
            public readonly ISshTunelConnection SshConnection;
            /// <summary>
            /// Held as ushort, so the count ranges from 0 to 65535.
            /// </summary>
            public ushort Count { get; set; }

            public SshConectionCounter(ISshTunelConnection sshTunel, ushort count)
            {
                SshConnection = sshTunel;
                Count = count;
            }
        }

        private static readonly Dictionary<string, SshConectionCounter> AllTunnels = new Dictionary<string, SshConectionCounter>();
        private static readonly object SyncRoot = new object();

        /// <summary>
        /// Read only when no tunnel is registered under the requested key; it is null by default,
        /// so it must be assigned before that happens.
        /// </summary>
        public static Func<SshTunelType> GetSshTunel { get; set; } = null;
        /// <summary>
        /// Passed to each new plink tunnel when it is created; changing it later does not affect
        /// tunnels already open.
        /// </summary>
        public static string PlinkPath = string.Empty;

        private static NLog.Logger Log => NLog.LogManager.GetCurrentClassLogger();

        public static ISshTunelConnection GetInstanse(string remoteMappedHost, string remoteHost, string userName, string password, uint sshPort, uint localMappedPort,
            uint remoteMappedPort)
        {
            Log.Debug(
                $"{nameof(GetInstanse)}. RemoteMappedHost: \"{remoteHost}\"; RemoteHost: \"{remoteMappedHost}\"; UserName: \"{userName}\"; Password.Length: \"{password?.Length}\"" +
                $"SshPort: \"{sshPort}\"; LocalMappedPort: \"{localMappedPort}\"; RemoteMappedPort: \"{remoteMappedPort}\"");

            ISshTunelConnection sshTunel;
            lock (SyncRoot)
            {
                var allTunnels = AllTunnels;
                var key = SshHelper.GetKey(remoteHost, localMappedPort);
                Log.Debug($"{nameof(GetInstanse)}. SshKey: {key}.");

                // A matching key means the tunnel is already open; CheckConflict throws before the
                // count changes, so a rejected request leaves the holder count as it was.
                if (allTunnels.ContainsKey(key))
                {
                    var version = allTunnels[key];
                    Log.Debug($"{nameof(GetInstanse)}. Checking conflict...");
                    version.SshConnection.CheckConflict(remoteMappedHost, remoteMappedPort, userName);
                    version.Count++;
                    Log.Debug($"{nameof(GetInstanse)}. Incremental. Current couter: {version.Count}.");
                    sshTunel = version.SshConnection;

                    Log.Debug($"{nameof(GetInstanse)}. Connection exists. \"{sshTunel.ToString()}\"");
                }
                else
                {
                    Log.Debug($"{nameof(GetInstanse)}. Use exists tunnel...");
                    var sshTunelType = GetSshTunel();
                    // Any value other than Plink, including a byte outside the listed members,
                    // gets the Rebex-based connection.
                    switch (sshTunelType)
                    {
                        case SshTunelType.Rebex:
                            Log.Debug($"{nameof(GetInstanse)}. Create rebex tunnel.");
                            sshTunel = new RebexSshConnection();
                            break;
                        case SshTunelType.Plink:
                            Log.Debug($"{nameof(GetInstanse)}. Create plink tunel.");
                            sshTunel = new PlinkSshTunel(PlinkPath);
                            break;
                        default:
                            Log.Debug($"{nameof(GetInstanse)}. Create rebex tunnel.");
                            sshTunel = new RebexSshConnection();
                            break;
                    }

                    Log.Debug($"{nameof(GetInstanse)}. Initializing tunnel.");
                    // The tunnel opens while the lock is held; if Initial throws, nothing is
                    // added, so the next request for this key tries again.
                    sshTunel.Initial(remoteMappedHost, remoteHost, userName, password, sshPort, remoteMappedPort, localMappedPort);

                    Log.Debug($"{nameof(GetInstanse)}. Adding tunnel.");
                    // The count starts at one for this caller; each later GetInstanse for the key
                    // must be matched by one Dispose.
                    allTunnels.Add(key, new SshConectionCounter(sshTunel, 1));
                }
            }

            Log.Debug($"{nameof(GetInstanse)}. Return: \"{sshTunel}\"");
            return sshTunel;
        }

        public static bool GlobalDispose(string key)
        {
            Log.Debug($"{nameof(GlobalDispose)}. Key: \"{key}\"");
            lock (SyncRoot)
            {
                var allTunnels = AllTunnels;
                if (allTunnels.ContainsKey(key))
                {
                    var sshConectionCounter = allTunnels[key];
                    // Example: with two holders, the first Dispose leaves 1 and returns false; the
                    // second leaves 0, removes the entry and returns true so that tunnel runs
                    // Close.
                    sshConectionCounter.Count = (ushort) (sshConectionCounter.Count - 1);
                    // The count is unsigned, so this matches only exactly zero.
                    if (sshConectionCounter.Count <= 0)
                    {
                        allTunnels.Remove(key);
                        return true;
                    }
                }
                else
                {
                    // A key that is not registered, such as a repeated Dispose after removal, only
                    // logs and returns false, so Close does not run again.
                    Log.Debug($"{nameof(GlobalDispose)}. Key: \"{key}\"");
                }
            }

            Log.Debug($"{nameof(GlobalDispose)}. Return");
            return false;
        }
    }
}
