using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using NLog;
using Tortevik.NET.DorneDex.Job.MySql.Def;

namespace Tortevik.Net.DorneDex.Service.PRINORA.DbmsBinPathResolver.MySql
{
	/// <summary>
	/// Finds a folder of the MySQL/MariaDB client tools (one holding mysql or mariadb) for the MySQL
	/// jobs: first among the tools under the program's DBMS folder (where the bundled tools and the
	/// downloaded archives are unpacked, MySqlDef.DbmsFolder), then in the folders of PATH.
	/// </summary>
	public static class MySqlBinPathDetector
	{
		/// <summary>
		/// Setting (environment) that moves the DBMS folder away from the program's folder.
		/// </summary>
		public const string DbmsFolderVariable = "DORNEDEX_DBMS_FOLDER";

		/// <summary>How deep below a root FindBinPath looks for the tools.</summary>
		private const int MaxSearchDepth = 4;

		private static readonly string[] ToolNames = { "mysql.exe", "mariadb.exe", "mysql", "mariadb" };

		/// <summary>
		/// The folder of the tools already on this machine, or null when there is none.
		/// </summary>
		public static string Detect()
		{
			var unpackDirectory = GetDefaultUnpackDirectory();
			var detected = FindBinPath(unpackDirectory);
			if (string.IsNullOrEmpty(detected))
			{
				detected = (Environment.GetEnvironmentVariable("PATH") ?? string.Empty)
					.Split(new[] { Path.PathSeparator }, StringSplitOptions.RemoveEmptyEntries)
					.Select(p => p.Trim().Trim('"'))
					.FirstOrDefault(p => p.Length > 0 && HasTool(p));
			}

			Log.Debug("{0}. Return: \"{1}\".", nameof(Detect), detected);
			return detected;
		}

		/// <summary>
		/// The folder the downloaded archives are unpacked in: the setting DORNEDEX_DBMS_FOLDER, else
		/// the DBMS folder beside the program, as the MySQL job looks for its tools there.
		/// </summary>
		public static string GetDefaultUnpackDirectory()
		{
			var configured = Environment.GetEnvironmentVariable(DbmsFolderVariable);
			if (!string.IsNullOrWhiteSpace(configured))
				return configured;

			var location = Assembly.GetEntryAssembly()?.Location;
			var programFolder = string.IsNullOrEmpty(location) ? AppDomain.CurrentDomain.BaseDirectory : Path.GetDirectoryName(location);
			return Path.Combine(programFolder, MySqlDef.DbmsFolder);
		}

		/// <summary>
		/// The shallowest folder at or below root (down to four levels) holding mysql or mariadb,
		/// a folder named bin first among those of one level; null when root is missing or holds none.
		/// </summary>
		public static string FindBinPath(string root)
		{
			if (string.IsNullOrEmpty(root) || !Directory.Exists(root))
				return null;

			var level = new List<string> { root };
			for (int depth = 0; depth <= MaxSearchDepth && level.Count > 0; depth++)
			{
				var found = level
					.OrderBy(p => string.Equals(Path.GetFileName(p.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)), "bin", StringComparison.OrdinalIgnoreCase) ? 0 : 1)
					.ThenBy(p => p, StringComparer.OrdinalIgnoreCase)
					.FirstOrDefault(HasTool);
				if (found != null)
					return found;

				var next = new List<string>();
				foreach (var folder in level)
				{
					try
					{
						next.AddRange(Directory.GetDirectories(folder));
					}
					catch (Exception ex) when (ex is UnauthorizedAccessException || ex is IOException)
					{
						Log.Debug(ex, "{0}. Skipped \"{1}\".", nameof(FindBinPath), folder);
					}
				}
				level = next;
			}

			return null;
		}

		private static bool HasTool(string folder)
		{
			try
			{
				return ToolNames.Any(name => File.Exists(Path.Combine(folder, name)));
			}
			catch (ArgumentException)
			{
				return false;
			}
		}

		private static Logger Log => LogManager.GetCurrentClassLogger();
	}
}
