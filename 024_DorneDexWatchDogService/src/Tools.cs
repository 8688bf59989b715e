/*
 * Shared helpers: the executable's folder, computed once and cached, and error and message logging
 * to the Windows event log under Def.ThisAppName, echoed to the console in console mode.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace DorneDex.WatchDogService
{
	public static class Tools
	{
		private static string _appFolderPath;

		public static string AppFolderPath => _appFolderPath ?? (_appFolderPath = (new FileInfo(Assembly.GetEntryAssembly().Location).Directory?.FullName ?? string.Empty));

		public static void WriteErrorToWinEventLog(Exception e)
		{
			// Failures of logging itself are swallowed, so a reporting call never throws into its
			// caller.
			try
			{
				string text = e.Message + Environment.NewLine + e.StackTrace;
				EventLog.WriteEntry(Def.ThisAppName, text, EventLogEntryType.Error);
				Logging(text);
			}
			catch
			{
			}
		}

		public static void WriteMessageToWinEventLog(string message)
		{
			try
			{
				EventLog.WriteEntry(Def.ThisAppName, message, EventLogEntryType.Information);
				Logging(message);
			}
			catch
			{
			}
		}

		private static void Logging(string s)
		{
			if (Program.IsConsoleMode)
			{
				Console.WriteLine(s);
			}
		}
	}
}
