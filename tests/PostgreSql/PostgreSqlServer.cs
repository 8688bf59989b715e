using System;
using System.Diagnostics;
using System.IO;
using Tests.MySql;
using Xunit;

namespace Tests.PostgreSql
{
	/// <summary>Runs a test only where Debian's PostgreSQL server and client are installed.</summary>
	public sealed class PostgreSqlFactAttribute : FactAttribute
	{
		public PostgreSqlFactAttribute()
		{
			if (PostgreSqlServer.BinFolder == null || !File.Exists("/usr/bin/pg_dump"))
			{
				Skip = "PostgreSQL is not installed (apt-get install postgresql postgresql-client).";
			}
		}
	}

	/// <summary>
	/// A PostgreSQL cluster of its own for the tests: initdb into a new folder under the temp
	/// folder (as the postgres user when the tests run as root), password logins only, started
	/// with pg_ctl on a free loopback port; the superuser is "postgres" with Password.
	/// </summary>
	public sealed class PostgreSqlServer : IDisposable
	{
		internal const string Password = "s3cret pw";

		private readonly string _root = Path.Combine(Path.GetTempPath(), "dornedex-pg-" + Guid.NewGuid().ToString("N").Substring(0, 8));
		private readonly string _data;

		/// <summary>The newest server's bin folder under /usr/lib/postgresql, or null.</summary>
		internal static string BinFolder
		{
			get
			{
				if (!Directory.Exists("/usr/lib/postgresql"))
				{
					return null;
				}

				string best = null;
				foreach (var folder in Directory.GetDirectories("/usr/lib/postgresql"))
				{
					if (File.Exists(Path.Combine(folder, "bin", "initdb")) &&
						(best == null || int.TryParse(Path.GetFileName(folder), out var v) && int.TryParse(Path.GetFileName(best), out var b) && v > b))
					{
						best = folder;
					}
				}

				return best == null ? null : Path.Combine(best, "bin");
			}
		}

		public PostgreSqlServer()
		{
			var bin = BinFolder;
			if (bin == null)
			{
				return;
			}

			Directory.CreateDirectory(_root);
			_data = Path.Combine(_root, "data");
			var pwFile = Path.Combine(_root, "pw");
			File.WriteAllText(pwFile, Password + "\n");
			if (IsRoot)
			{
				Run("chown", $"-R postgres \"{_root}\"");
			}

			AsPostgres(Path.Combine(bin, "initdb"), $"-D \"{_data}\" -U postgres -A scram-sha-256 --pwfile=\"{pwFile}\"");
			Port = (ushort)LocalPorts.FreePort();
			AsPostgres(Path.Combine(bin, "pg_ctl"), $"-D \"{_data}\" -o \"-p {Port} -k {_root} -c listen_addresses=127.0.0.1\" -l \"{_root}/log\" -w start");
		}

		public ushort Port { get; }

		private static bool IsRoot => Environment.UserName == "root";

		/// <summary>Runs SQL through psql as postgres and returns its unaligned output.</summary>
		public string Sql(string sql, string database = "postgres")
		{
			return Run("/usr/bin/psql", $"--host=127.0.0.1 --port={Port} --username=postgres --dbname={database} --no-password -X -At -v ON_ERROR_STOP=1 -c \"{sql.Replace("\"", "\\\"")}\"",
				"PGPASSWORD=" + Password);
		}

		private string AsPostgres(string file, string arguments)
		{
			return IsRoot ? Run("runuser", $"-u postgres -- {file} {arguments}") : Run(file, arguments);
		}

		private static string Run(string file, string arguments, string environment = null)
		{
			var psi = new ProcessStartInfo(file, arguments)
			{
				UseShellExecute = false,
				RedirectStandardOutput = true,
				RedirectStandardError = true
			};
			if (environment != null)
			{
				var pair = environment.Split(new[] { '=' }, 2);
				psi.EnvironmentVariables[pair[0]] = pair[1];
			}

			using (var process = Process.Start(psi))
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
			if (_data == null)
			{
				return;
			}

			try
			{
				AsPostgres(Path.Combine(BinFolder, "pg_ctl"), $"-D \"{_data}\" -m immediate -w stop");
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
