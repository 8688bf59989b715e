using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using HtmlAgilityPack;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using NLog;

namespace Net.Tortevik.DorneDex.Job.CliConnection
{
	/// <summary>
	/// Runs queries and script files through a database's command-line client (mysql, psql). A
	/// derived class gives the client's path, environment and argument strings; queries are asked
	/// for with HTML output (both clients' --html), whose table rows are read back into tuples.
	/// A client that exits with a non-zero code throws the exception CreateCliException builds.
	/// </summary>
	public abstract class CliConnectionHandlerBase : ICliConnection, IDisposable
	{
		public abstract IDatabaseConnectionInfo ConnectionInfo { get; }

		/// <summary>How long a query may run, in seconds, when the caller gives no limit.</summary>
		public virtual int ExitTimeOutSec => 30;

		protected abstract string ExePath { get; }

		protected abstract Dictionary<string, string> EnviromentVars { get; }

		/// <summary>Arguments that run the query and print the client's plain output.</summary>
		protected abstract string GetArgumentUnformatedResult(string query);

		/// <summary>Arguments that run the query and print its result as an HTML table.</summary>
		protected abstract string GetCliArgumentString(string query);

		/// <summary>Arguments that run a script file.</summary>
		protected abstract string GetCliArgumentString(FileInfo fileInfo);

		private static Logger Log => LogManager.GetCurrentClassLogger();

		protected virtual ProcessStartInfo DoCreateProcessStartInfo(string arguments)
		{
			return new ProcessStartInfo(ExePath, arguments)
			{
				CreateNoWindow = true,
				ErrorDialog = false,
				RedirectStandardInput = true,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
				UseShellExecute = false,
				WindowStyle = ProcessWindowStyle.Hidden
			};
		}

		/// <summary>The exception for a client that exited with exitCode; output is its error text (else its output).</summary>
		protected virtual Exception CreateCliException(Process process, int exitCode, string output)
		{
			var tool = Path.GetFileName(process.StartInfo.FileName);
			return new InvalidOperationException(string.IsNullOrWhiteSpace(output)
				? $"{tool} exited with code {exitCode}."
				: output.Trim());
		}

		/// <summary>Text written to the client's standard input (null: none, the input is closed at once).</summary>
		protected virtual string GetStandardInput(FileInfo fileInfo) => null;

		public virtual string ExecuteFile(FileInfo fileInfo, CancellationToken cancellationToken, int? exitTimeOut = null)
		{
			return Run(GetCliArgumentString(fileInfo), GetStandardInput(fileInfo), cancellationToken, exitTimeOut);
		}

		public virtual string ExecuteQueryUnformatted(string query, CancellationToken cancellationToken, int? exitTimeOut = null)
		{
			return Run(GetArgumentUnformatedResult(query), null, cancellationToken, exitTimeOut ?? ExitTimeOutSec);
		}

		public ValueTuple<T>[] ExecuteQuery<T>(string query, CancellationToken cancelationToken)
		{
			return Query(query, cancelationToken).Select(r => new ValueTuple<T>(Cell<T>(r, 0))).ToArray();
		}

		public (T, T1)[] ExecuteQuery<T, T1>(string query, CancellationToken cancelationToken)
		{
			return Query(query, cancelationToken).Select(r => (Cell<T>(r, 0), Cell<T1>(r, 1))).ToArray();
		}

		public (T, T1, T2)[] ExecuteQuery<T, T1, T2>(string query, CancellationToken cancelationToken)
		{
			return Query(query, cancelationToken).Select(r => (Cell<T>(r, 0), Cell<T1>(r, 1), Cell<T2>(r, 2))).ToArray();
		}

		/// <summary>The client's HTML output of the query (read with ParseHtmlTable).</summary>
		public string ExecuteQueryHtml(string query, CancellationToken cancellationToken)
		{
			return Run(GetCliArgumentString(query), null, cancellationToken, ExitTimeOutSec);
		}

		private List<string[]> Query(string query, CancellationToken cancellationToken)
		{
			var output = ExecuteQueryHtml(query, cancellationToken);
			// A client that printed something but no table answered with messages only.
			if (!string.IsNullOrWhiteSpace(output) && output.IndexOf("<table", StringComparison.OrdinalIgnoreCase) < 0)
			{
				throw new Exceptions.CliConnectionEmptyResponseError(output.Trim());
			}

			return ParseHtmlTable(output);
		}

		/// <summary>
		/// The data rows (rows of td cells; the th header row is left out) of the first table in
		/// the client's HTML output, cells decoded; no table (an empty result) gives no rows.
		/// </summary>
		public static List<string[]> ParseHtmlTable(string html)
		{
			var rows = new List<string[]>();
			if (string.IsNullOrWhiteSpace(html))
			{
				return rows;
			}

			var document = new HtmlDocument();
			document.LoadHtml(html);
			var table = document.DocumentNode.Descendants("table").FirstOrDefault();
			if (table == null)
			{
				return rows;
			}

			foreach (var tr in table.Descendants("tr"))
			{
				var cells = tr.Elements("td").ToArray();
				if (cells.Length == 0)
				{
					continue;
				}

				rows.Add(cells.Select(td => HtmlEntity.DeEntitize(td.InnerText).Trim()).ToArray());
			}

			return rows;
		}

		/// <summary>A cell as T: missing, empty (psql) or NULL (mysql) gives default(T), else the text converted invariantly.</summary>
		private static T Cell<T>(string[] row, int index)
		{
			var text = index < row.Length ? row[index] : null;
			var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
			if (type == typeof(string))
			{
				return text == "NULL" ? default : (T)(object)text;
			}

			if (string.IsNullOrEmpty(text) || text == "NULL")
			{
				return default;
			}

			if (type == typeof(bool))
			{
				return (T)(object)(text == "t" || text == "1" || text.Equals("true", StringComparison.OrdinalIgnoreCase) || text.Equals("on", StringComparison.OrdinalIgnoreCase));
			}

			if (type.IsEnum)
			{
				return (T)Enum.Parse(type, text, true);
			}

			return (T)Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Runs the client with the arguments, waits for it (at most timeoutSec seconds when given;
		/// a cancelled token kills it) and returns its output; a non-zero exit code throws.
		/// </summary>
		protected string Run(string arguments, string standardInput, CancellationToken cancellationToken, int? timeoutSec)
		{
			var psi = DoCreateProcessStartInfo(arguments);
			psi.RedirectStandardInput = true;
			psi.RedirectStandardOutput = true;
			psi.RedirectStandardError = true;
			psi.UseShellExecute = false;
			psi.StandardOutputEncoding = Encoding.UTF8;
			psi.StandardErrorEncoding = Encoding.UTF8;
			var environment = EnviromentVars;
			if (environment != null)
			{
				foreach (var pair in environment)
				{
					psi.EnvironmentVariables[pair.Key] = pair.Value;
				}
			}

			Log.Debug("{0}. FileName: \"{1}\"; Arguments.Length: \"{2}\".", nameof(Run), psi.FileName, arguments?.Length);

			using (var process = Process.Start(psi))
			{
				if (process == null)
				{
					throw new InvalidOperationException("Failed to start " + psi.FileName + ".");
				}

				var output = process.StandardOutput.ReadToEndAsync();
				var error = process.StandardError.ReadToEndAsync();
				try
				{
					if (standardInput != null)
					{
						process.StandardInput.Write(standardInput);
					}

					process.StandardInput.Close();
				}
				catch (IOException)
				{
					// The client stopped reading (it failed early): its error output tells why.
				}

				var watch = Stopwatch.StartNew();
				while (!process.WaitForExit(250))
				{
					if (cancellationToken.IsCancellationRequested || (timeoutSec.HasValue && watch.Elapsed.TotalSeconds > timeoutSec.Value))
					{
						try
						{
							process.Kill();
						}
						catch (InvalidOperationException)
						{
						}

						cancellationToken.ThrowIfCancellationRequested();
						throw new TimeoutException($"{Path.GetFileName(psi.FileName)} did not finish within {timeoutSec} s.");
					}
				}

				process.WaitForExit();
				Task.WaitAll(output, error);
				if (process.ExitCode != 0)
				{
					throw CreateCliException(process, process.ExitCode, string.IsNullOrWhiteSpace(error.Result) ? output.Result : error.Result);
				}

				return output.Result;
			}
		}

		public virtual void Dispose()
		{
		}
	}
}
