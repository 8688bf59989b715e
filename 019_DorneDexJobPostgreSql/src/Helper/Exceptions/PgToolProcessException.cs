/*
 * Wraps a failed process run as an exception that keeps the exit code and copies of the output and
 * error lines, and builds its message from both logs.
 */
namespace DorneDex.Job.PostgreSql.Helper.Exceptions;

using System.Collections.Generic;
using System;
using System.Linq;

public class PgToolProcessException:Exception
{
	public int ExitCode { get; }
	public IReadOnlyList<string> OutputLog { get; }
	public IReadOnlyList<string> ErrorLog { get; }

	public PgToolProcessException(int exitCode, IList<string> outputLog, IList<string> errorLog)
		: base(BuildMessage(exitCode, outputLog, errorLog))
	{
		ExitCode = exitCode;
		// Null logs become empty lists, so callers can search ErrorLog without null checks.
		OutputLog = outputLog?.ToList() ?? new List<string>();
		ErrorLog = errorLog?.ToList() ?? new List<string>();
	}

	private static string BuildMessage(int exitCode, IList<string> outputLog, IList<string> errorLog)
	{
		var output = outputLog != null && outputLog.Count > 0 ? string.Join(Environment.NewLine, outputLog) : string.Empty;
		var error = errorLog != null && errorLog.Count > 0 ? string.Join(Environment.NewLine, errorLog) : string.Empty;

		// The output lines come first, then the error lines. For example, exit code 1 with output
		// "a" and error "b" gives "Process exited with code 1. Error: a", a newline, then "b".
		// With both logs empty, the message ends after the code.
		var combined = string.IsNullOrEmpty(output)
			? error
			: string.IsNullOrEmpty(error)
				? output
				: $"{output}{Environment.NewLine}{error}";

		return $"Process exited with code {exitCode}.{(string.IsNullOrEmpty(combined) ? "" : $" Error: {combined}")}";
	}
}
