using System;
using System.Collections.Generic;
using NLog;

namespace Net.Tortevik.DorneDex.Network.SSH
{
	/// <summary>
	/// Opens the SSH tunnels of the database jobs. Tunnels are shared: a second request for the
	/// same SSH server and local port gets the open tunnel (when it forwards to the same place
	/// with the same user) and the tunnel closes when its last user disposes it.
	/// </summary>
	public static class SshTunnelFactory
	{
		private static readonly Dictionary<string, SshTunnelConnection> AllTunnels = new Dictionary<string, SshTunnelConnection>();
		private static readonly object SyncRoot = new object();

		/// <summary>Which SSH client carries new tunnels (the service points this at its agent settings); unset means Ssh2Csharp.</summary>
		public static Func<SshTunnelType> GetSshTunelType { get; set; }

		/// <summary>The plink program for SshTunnelType.Plink; empty means "plink" on the path.</summary>
		public static string PlinkPath { get; set; } = string.Empty;

		private static Logger Log => LogManager.GetCurrentClassLogger();

		public static string GetKey(string sshHost, uint localPort)
		{
			return $"{sshHost}:{localPort}";
		}

		/// <summary>
		/// Gives a use of the tunnel the settings describe, opening it when none is open for that
		/// SSH server and local port. Throws when the open one forwards elsewhere or for another user,
		/// or when the tunnel cannot be opened.
		/// </summary>
		public static ISshTunnelConnection GetInstanse(SshTunnelSettings settings)
		{
			if (settings == null)
			{
				throw new ArgumentNullException(nameof(settings));
			}

			Log.Debug("{0}. Begin. Settings: {1}.", nameof(GetInstanse), settings);

			lock (SyncRoot)
			{
				var key = settings.Key;
				if (AllTunnels.TryGetValue(key, out var tunnel))
				{
					tunnel.CheckConflict(settings);
					tunnel.AddUse();
					Log.Debug("{0}. Return the open tunnel. Key: \"{1}\".", nameof(GetInstanse), key);
					return tunnel;
				}

				var type = GetSshTunelType?.Invoke() ?? SshTunnelType.Ssh2Csharp;
				tunnel = new SshTunnelConnection(settings, type, PlinkPath);
				tunnel.Open();
				AllTunnels.Add(key, tunnel);

				Log.Debug("{0}. Return a new tunnel. Key: \"{1}\"; Type: \"{2}\".", nameof(GetInstanse), key, type);
				return tunnel;
			}
		}

		/// <summary>Releases one use; true when it was the last one (the tunnel is then closed by the caller).</summary>
		internal static bool Release(SshTunnelConnection tunnel)
		{
			lock (SyncRoot)
			{
				if (tunnel.RemoveUse() > 0)
				{
					return false;
				}

				if (AllTunnels.TryGetValue(tunnel.Key, out var open) && ReferenceEquals(open, tunnel))
				{
					AllTunnels.Remove(tunnel.Key);
				}

				return true;
			}
		}
	}
}
