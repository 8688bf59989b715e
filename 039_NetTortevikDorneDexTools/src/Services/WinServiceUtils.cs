/*
 * Queries and controls Windows services. It maps a process id to a service name through WMI and
 * sets recovery and start options by launching sc.exe. It also checks, starts or stops a service
 * through ServiceController. Start and stop wait up to 30 seconds and only log a timeout;
 * afterwards they throw UnexpectedServiceState if the target state was not reached.
 */
using System;
using System.Diagnostics;
using System.Management;
using System.Reflection;
using System.ServiceProcess;
using NLog;

namespace Net.Tortevik.DorneDex.Tools.Services
{
	public static class WinServiceUtils
    {


		private static Logger Log => LogManager.GetCurrentClassLogger();


		/// <summary>
		/// Returns the name of the one service whose ProcessId equals pid, or null when WMI finds
		/// none. A second matching row throws InvalidOperationException, so callers must handle a
		/// process that hosts several services.
		/// </summary>
		public static string GetServiceNameByPid(uint pid)
		{
			string serviceName = null;
			var svcquery = string.Format(@"SELECT NAME FROM WIN32_SERVICE WHERE PROCESSID = {0}", pid);
			var searcher = new ManagementObjectSearcher(svcquery);
			foreach (var o in searcher.Get())
			{
				if (serviceName != null)
				{
					throw new InvalidOperationException("PID correspond two or above service name");
				}	
				serviceName = (string)o["NAME"];                
			}
			return serviceName;
		}

        /// <summary>
        /// Runs sc.exe at most twice: first to set the failure actions, then, only when startType
        /// is non-empty, to set the start type. Any exception is logged and rethrown. Neither
        /// process is waited on and no exit code is read, so the method can return before sc.exe
        /// finishes.
        /// </summary>
        public static void ConfigureDorneDexService(string ntServiceName, string startType)
        {
            Log.Debug("{0}. NtServiceName: \"{1}\"; StartType: \"{2}\"", nameof(ConfigureDorneDexService), ntServiceName, startType);

            try
            {

				string args;

				// Produces e.g. failure "Svc" reset= 86400 actions=
				// run/90000/restart/90000/run/90000 command= "\"<entry assembly path>\"
				// -reportError -runWatchdog %1%". The failure count resets after 86400 seconds,
				// and each of the three actions waits 90000 ms. The escaped inner quotes keep the
				// executable path as one token inside the quoted command value.
				args =
					"failure " +
					QuoteArgument(ntServiceName) +
					" reset= " +
					"86400" +
					" actions= " +
					"run/90000" +
					"/restart/90000" +
					"/run/90000" +
					" command= " +
					"\"" +
					"\\\"" +
					Assembly.GetEntryAssembly().Location +
					"\\\"" +
					" " +
					"-reportError" +
					" " +
					"-runWatchdog" +
					" " +
					"%1%" +
					"\"";

				Log.Debug("{0}. Running sc.exe... Args: \"{1}\"", nameof(ConfigureDorneDexService), args);
				using (var process = Process.Start(new ProcessStartInfo("sc.exe")
				{
					Arguments = args,
					CreateNoWindow = true,
					WindowStyle = ProcessWindowStyle.Hidden
				}))
				{
				}

				if (false == string.IsNullOrEmpty(startType))
				{
					args = "config " + QuoteArgument(ntServiceName) + " start= " + QuoteArgument(startType);
					Log.Debug("{0}. Running sc.exe... Args: \"{1}\"", nameof(ConfigureDorneDexService), args);
					using (var process = Process.Start(new ProcessStartInfo("sc.exe")
					{
						Arguments = args,
						CreateNoWindow = true,
						WindowStyle = ProcessWindowStyle.Hidden
					}))
					{
					}
				}
			}
			catch (Exception ex)
			{
				Log.Error(ex, nameof(ConfigureDorneDexService));
                throw;
            }

            Log.Debug("{0}. Return", nameof(ConfigureDorneDexService));
        }

		/// <summary>
		/// Removes every double quote and backslash before wrapping the value in quotes, so it
		/// cannot end the argument early. For example, My"Svc becomes "MySvc", and null becomes "".
		/// </summary>
		private static string QuoteArgument(string value)
		{
			return "\"" + (value ?? string.Empty).Replace("\"", string.Empty).Replace("\\", string.Empty) + "\"";
		}

		public static bool WindowsServiceIsRunning(string serviceName)
		{
			Log.Debug("{0}. Begin. ServiceName: \"{1}\".", nameof(WindowsServiceIsRunning), serviceName);
			using (var svc = new ServiceController(serviceName))
			{
				var rez = svc.Status == ServiceControllerStatus.Running;
				Log.Debug("{0}. Return: {1}.", nameof(WindowsServiceIsRunning), rez);
				return rez;
			}
		}

		public static void StopWindowsService(string serviceName)
		{
			Log.Debug("{0}. Begin. ServiceName: \"{1}\".", nameof(StopWindowsService), serviceName);
			using (var svc = new ServiceController(serviceName))
			{
				if (svc.Status == ServiceControllerStatus.Running)
				{
					svc.Stop();
					try
					{
						svc.WaitForStatus(ServiceControllerStatus.Stopped, timeout: TimeSpan.FromSeconds(30));
					}
					catch (System.ServiceProcess.TimeoutException)
					{
						Log.Error("Timeout while waiting for service " + serviceName + " to start.");
					}
					// Refresh re-reads the status so the check below sees the state after the
					// wait, even when the wait timed out. A service that was not Running at entry
					// skips the stop and still throws unless it is already Stopped, for example
					// when it is StopPending.
					svc.Refresh();
				}

				if (svc.Status != ServiceControllerStatus.Stopped)
					throw new UnexpectedServiceState(serviceName, svc.Status, "Failed to stop \"" + serviceName + "\" service.");
				Log.Debug("{0}. Return.", nameof(StopWindowsService));
			}
		}

		public static void StartWindowsService(string serviceName)
		{
			Log.Debug("{0}. Begin. ServiceName: \"{1}\".", nameof(StartWindowsService), serviceName);
			using (var svc = new ServiceController(serviceName))
			{
				if (svc.Status != ServiceControllerStatus.Running)
				{
					svc.Start();
					try
					{
						svc.WaitForStatus(ServiceControllerStatus.Running, timeout: TimeSpan.FromSeconds(30));
					}
					catch (System.ServiceProcess.TimeoutException)
					{
						Log.Error("Timeout while waiting for service \"" + serviceName + "\" to start.");
					}
					// A service already Running is left alone. Otherwise, if it is still not
					// Running after the wait, the exception carries its last status.
					svc.Refresh();
				}

				if (svc.Status != ServiceControllerStatus.Running)
					throw new UnexpectedServiceState(serviceName, svc.Status, "Failed to start \"" + serviceName + "\" service.");
				Log.Debug("{0}. Return.", nameof(StartWindowsService));
			}
		}
	}
}
