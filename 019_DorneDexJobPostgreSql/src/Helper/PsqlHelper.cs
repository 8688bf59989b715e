/*
 * Runs the executable at psqlPath on a dump file given through --file, with quoted connection
 * options and the password passed as PGPASSWORD. It prints the argument string to the console and
 * throws when the exit code is nonzero.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Net.Tortevik.DorneDex.Tools.OS;

namespace DorneDex.Job.PostgreSql.Helper {
	internal static class PsqlHelper {
		internal static void Restore(string psqlPath, string hostName, int port, string username, string password, string dbName, string dumpFile) {
		    var args = new StringBuilder();

		    args.Append(" --host=").Append(QuoteArg(hostName));
		    args.Append(" --port=").Append(port);
		    args.Append(" --username=").Append(QuoteArg(username));
		    args.Append(" --dbname=").Append(QuoteArg(dbName));
		    args.Append(" --file=").Append(QuoteArg(dumpFile));

			var argsString = args.ToString();

			// The printed arguments show host, port, user, database and file but not the password,
			// which travels only in the environment.
			Console.WriteLine(args);

		    var env = new Dictionary<string, string>() { { "PGPASSWORD", password } };

		    string error;
		    var code = OsUtils.ExecuteCliExe(psqlPath, argsString, env, out error);
		    if (code != 0) {
		        throw new InvalidOperationException($"pg_restore error: {error}");
		    }
		}

		private static string QuoteArg(string value) {
			return "\"" + (value ?? string.Empty).Replace("\"", "\\\"") + "\"";
		}
	}
}
