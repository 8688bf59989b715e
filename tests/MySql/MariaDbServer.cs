using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace Tests.MySql
{
	/// <summary>Runs a test only where Debian's MariaDB server and client are installed.</summary>
	public sealed class MariaDbFactAttribute : FactAttribute
	{
		public MariaDbFactAttribute()
		{
			if (!File.Exists(MariaDbServer.Server) || !File.Exists("/usr/bin/mysqldump"))
			{
				Skip = "MariaDB is not installed (apt-get install mariadb-server mariadb-client).";
			}
		}
	}

	/// <summary>
	/// A MariaDB server of its own for the tests: a new data folder under the temp folder, on a
	/// free loopback port, with binary logs on, and a user "dorne" (password "p\"w d") that may do
	/// everything. Tools holds the client tools under the Windows names the MySQL job runs
	/// (mysql.exe, mysqldump.exe, mysqlbinlog.exe), linked to Debian's.
	/// </summary>
	public sealed class MariaDbServer : IDisposable
	{
		internal const string Server = "/usr/sbin/mariadbd";
		internal const string User = "dorne";
		internal const string Password = "p\"w d";

		private readonly string _root = Path.Combine(Path.GetTempPath(), "dornedex-mariadb-" + Guid.NewGuid().ToString("N").Substring(0, 8));
		private readonly Process _server;

		public MariaDbServer()
		{
			if (!File.Exists(Server))
			{
				return;
			}

			Directory.CreateDirectory(_root);
			Tools = Path.Combine(_root, "bin");
			Directory.CreateDirectory(Tools);
			foreach (var tool in new[] { "mysql", "mysqldump", "mysqlbinlog" })
			{
				Run("ln", $"-s /usr/bin/{tool} \"{Path.Combine(Tools, tool + ".exe")}\"");
			}

			var data = Path.Combine(_root, "data");
			Run("mariadb-install-db", $"--no-defaults --datadir=\"{data}\" --user=root --auth-root-authentication-method=normal --skip-test-db");
			Port = (ushort)LocalPorts.FreePort();
			_server = Process.Start(new ProcessStartInfo(Server,
				$"--no-defaults --datadir=\"{data}\" --socket=\"{_root}/sock\" --port={Port} --bind-address=127.0.0.1 --user=root " +
				$"--log-bin=\"{data}/binlog\" --server-id=1 --pid-file=\"{_root}/pid\" --skip-name-resolve")
			{
				UseShellExecute = false,
				RedirectStandardError = true,
				RedirectStandardOutput = true
			});
			_server.ErrorDataReceived += (s, e) => { };
			_server.BeginErrorReadLine();

			for (var i = 0; ; i++)
			{
				try
				{
					Sql("SELECT 1;");
					break;
				}
				catch (InvalidOperationException) when (i < 60)
				{
					Thread.Sleep(500);
				}
			}

			Sql($"CREATE USER '{User}'@'127.0.0.1' IDENTIFIED BY '{Password.Replace("'", "''")}'; GRANT ALL PRIVILEGES ON *.* TO '{User}'@'127.0.0.1' WITH GRANT OPTION;");
		}

		public ushort Port { get; }

		public string Tools { get; }

		/// <summary>Runs SQL as root through Debian's mysql client and returns its tab-separated output.</summary>
		public string Sql(string sql, string database = null)
		{
			return Run("/usr/bin/mysql", $"--host 127.0.0.1 --port {Port} --user root --batch --skip-column-names " +
				$"--execute \"{sql.Replace("\\", "\\\\").Replace("\"", "\\\"")}\" {database}");
		}

		private static string Run(string file, string arguments)
		{
			using (var process = Process.Start(new ProcessStartInfo(file, arguments)
			{
				UseShellExecute = false,
				RedirectStandardOutput = true,
				RedirectStandardError = true
			}))
			{
				var output = process.StandardOutput.ReadToEndAsync();
				var error = process.StandardError.ReadToEnd();
				process.WaitForExit();
				if (process.ExitCode != 0)
				{
					throw new InvalidOperationException($"{file} {arguments}: {error}");
				}

				return output.Result;
			}
		}

		public void Dispose()
		{
			try
			{
				if (_server != null && !_server.HasExited)
				{
					_server.Kill();
					_server.WaitForExit(10000);
				}
			}
			catch (InvalidOperationException)
			{
			}

			try
			{
				Directory.Delete(_root, true);
			}
			catch (IOException)
			{
			}
		}
	}
}
