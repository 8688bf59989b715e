/*
 * Restores a dump file by running the given executable with quoted connection options and passing
 * the password only through the PGPASSWORD environment variable. A nonzero exit code becomes an
 * exception carrying the captured error text.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Net.Tortevik.DorneDex.Tools.OS;

namespace DorneDex.Job.PostgreSql.Helper {
	internal static class PgRestoreHelper {
		internal static void Restore(string pgRestorePath, string hostName, int port, string username, string password, string dbName, string dumpFile) {
			var args = new StringBuilder();

			args.Append(" --host=").Append(QuoteArg(hostName));
			args.Append(" --port=").Append(port);
			args.Append(" --username=").Append(QuoteArg(username));
			args.Append(" --dbname=").Append(QuoteArg(dbName));
			args.Append(" ").Append(QuoteArg(dumpFile));

			var argsString = args.ToString();
			var env = new Dictionary<string, string>() { { "PGPASSWORD", password } };

			string error;
			var code = OsUtils.ExecuteCliExe(pgRestorePath, argsString, env, out error);
			if (code != 0) {
				throw new InvalidOperationException($"pg_restore error: {error}");
			}
		}

		private static string QuoteArg(string value) {
			// Null becomes an empty quoted string, and embedded quotes get a backslash, so ab"c
			// becomes "ab\"c".
			return "\"" + (value ?? string.Empty).Replace("\"", "\\\"") + "\"";
		}
	}
}
