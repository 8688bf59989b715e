/*
 * Shares SSH tunnels between callers by reference counting, keyed by remote host and local mapped
 * port. GetInstanse, under one static lock, either hands back the registered connection (after
 * CheckConflict and a count increment) or builds a new one, opens its tunnel and registers it with
 * count 1. Dispose takes the same lock, decrements the count and closes the tunnel when it reaches
 * zero. Each GetInstanse call should therefore be paired with exactly one Dispose on the returned
 * object.
 */
using System;
using System.Collections.Generic;
using NLog;

namespace Tortevik.NET.DorneDex.Job.MySql.Helpers.Ssh
{
  public class SshConnection : IDisposable
  {
    #region static

    /// <summary>
    /// Maps each GetKey value to its live connection and the number of holders that have not yet
    /// disposed it; read and written only inside lock (SyncRoot).
    /// </summary>
    private static readonly Dictionary<string, SshConectionCounter> AllTunnels =
      new Dictionary<string, SshConectionCounter>();

    private static readonly object SyncRoot = new object();

    public static SshConnection GetInstanse(
      string remoteMappedHost, string remoteHost, string userName, string password, uint sshPort, uint localMappedPort,
      uint remoteMappedPort)
    {
      // Only the password length is written to the log, never the password itself.
      Log.Debug("{0}. RemoteMappedHost: \"{1}\"; RemoteHost: \"{2}\"; UserName: \"{3}\"; Password.Length: \"{4}\"" +
                "SshPort: \"{5}\"; LocalMappedPort: \"{6}\"; RemoteMappedPort: \"{7}\"", "GetInstanse", remoteMappedHost,
                remoteHost, userName, password?.Length, sshPort, localMappedPort, remoteMappedPort);
      SshConnection sshConection;
      lock (SyncRoot)
      {
        var tunnels = AllTunnels;
        // For remoteHost "db" and localMappedPort 3307 the key is "db:3307"; the SSH port and
        // password play no part in it.
        var key = GetKey(remoteHost, localMappedPort);
        if (tunnels.ContainsKey(key))
        {
          var sshTunnel = tunnels[key];
          // Throws before the count is touched, so a conflicting request leaves the existing
          // holders' count unchanged.
          sshTunnel.SshConnection.CheckConflict(remoteMappedHost, remoteMappedPort, userName);
          sshTunnel.Count++;
          sshConection = sshTunnel.SshConnection;
          Log.Debug("{0}. Connection exists. \"{1}\"", "GetInstanse", sshConection.ToString());
        }
        else
        {
          sshConection = new SshConnection(remoteMappedHost, remoteHost, userName, password, sshPort, remoteMappedPort,
                                           localMappedPort);
          // The tunnel is opened before registration, so if OpenTunnel throws nothing is added and
          // a later call with the same key tries again.
          sshConection.OpenTunnel();
          tunnels.Add(key, new SshConectionCounter(sshConection, 1));
        }
      }
      Log.Debug("{0}. Return: \"{1}\"", "GetInstanse", sshConection);
      return sshConection;
    }

    private static string GetKey(string remoteHost, uint localPort)
    {
      return $"{remoteHost}:{localPort}";
    }

    /// <summary>
    /// Only the remote mapped host, remote mapped port and user name are compared; password and SSH
    /// port differences pass.
    /// </summary>
    public void CheckConflict(string remouteMappedHost, uint remouteMappedPort, string userName)
    {
      if (remouteMappedHost != _remoteMappedHost || remouteMappedPort != _remoteMappedPort || userName != _userName)
        throw new InvalidOperationException(
          $"SSH conflicts with the opened tunnel \"{_localMappedPort}:{_remoteHost}:{remouteMappedPort} {_remoteMappedHost}\".");
    }

    #endregion

    #region data

    private readonly string _remoteMappedHost;
    private readonly string _remoteHost;
    private readonly string _userName;
    private readonly string _password;
    private readonly uint _sshPort;
    private readonly uint _remoteMappedPort;
    private readonly uint _localMappedPort;

    private Rebex.Net.Ssh _ssh;
    private Rebex.Net.SshTunnel _sshTunnel;

    #endregion

    private class SshConectionCounter
    {
      public SshConectionCounter(SshConnection sshTunel, ushort count)
      {
        SshConnection = sshTunel;
        Count = count;
      }

      public readonly SshConnection SshConnection;
      /// <summary>
      /// Number of GetInstanse callers still holding this connection; starts at 1 for the creator.
      /// </summary>
      public ushort Count { get; set; }
    }

    #region

    private SshConnection(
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
    }

    private void OpenTunnel()
    {
      Log.Debug("{0}. Open tunnel: \"{1}\"", "OpenTunnel", ToString());
      // Fills _ssh and _sshTunnel through out parameters, which makes IsOpened true.
      SshHelper.OpenSshTunelByRebex(_remoteMappedHost, _remoteHost, _userName, _password, _sshPort, _remoteMappedPort,
                             _localMappedPort, out _ssh, out _sshTunnel);
      Log.Debug("{0}. Return", "OpenTunnel");
    }

    private void CloseTunnel()
    {
      Log.Debug("{0}. Close tunnel: \"{1}\"", "CloseTunnel", ToString());
      SshHelper.CloseSshTunel(_ssh, _sshTunnel);
      // Clearing both fields makes IsOpened report false after the tunnel is closed.
      _ssh = null;
      _sshTunnel = null;
      Log.Debug("{0}. Return", "CloseTunnel");
    }

    public bool IsOpened => _sshTunnel != null;

    public override string ToString()
    {
      return $"RemoteMappedHost: \"{_remoteMappedHost}\", RemouteHost: \"{_remoteHost}\"," +
             $" UserName: \"{_userName}\", PasswordLen: \"{_password?.Length}\"," +
             $" SshPort: \"{_sshPort}\", RemouteMapedPort: \"{_remoteMappedPort}\", LocalMapedPort: \"{_localMappedPort}\"";
    }

    public void Dispose()
    {
      Log.Debug("{0}. Instance: \"{1}\"", "Dispose", this);
      lock (SyncRoot)
      {
        var tunnels = AllTunnels;
        // A connection whose entry was already removed, for example one disposed again after its
        // count reached zero, is only logged.
        if (tunnels.ContainsKey(Key))
        {
          var tunnelCounter = tunnels[Key];
          tunnelCounter.Count--;
          if (tunnelCounter.Count <= 0)
          {
            // The entry is removed before the tunnel is closed, both while the lock is held, so no
            // GetInstanse for the same key picks up a tunnel that is being torn down or failed to close.
            tunnels.Remove(Key);
            CloseTunnel();
          }
        }
        else
          Log.Debug("{0}. Unknown instance: \"{1}\"", "Dispose", this);
      }
      Log.Debug("{0}. Return", "Dispose");
    }

    /// <summary>
    /// Resolves the logger on every access rather than caching it.
    /// </summary>
    private static Logger Log => LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Recomputed from the same fields GetInstanse used, so Dispose finds the entry it was
    /// registered under.
    /// </summary>
    public string Key => GetKey(_remoteHost, _localMappedPort);

    #endregion
  }
}
