/*
 * Wraps the service-manager and file operations the guarding loop uses for the service named by
 * TargetServiceProvider.ServiceName. Queries open a fresh controller each time and turn errors
 * into defaults (false, Stopped), and the last update time is kept in a ProgramData file so the
 * update interval carries over across restarts.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;
// Mono has no service manager: the stand-in answers for the service as this machine runs it (stubs/).
using ServiceController = Stubs.ServiceProcess.ServiceController;

namespace DorneDex.WatchDogService
{
	public static class WatchDogHelper
	{
		public static void SaveUpdateTime()
		{
			try
			{
				// The time is written in the current culture's format and read back with
				// DateTime.TryParse; an unreadable file just yields a zero correction.
				File.WriteAllText(GetWatchDogUpdateTimePath(), DateTime.UtcNow.ToString());
			}
			catch
			{
			}
		}

		public static long GetCorrectionUpdateInverval()
		{
			long result = 0;
			try
			{
				var fileInfo = new FileInfo(GetWatchDogUpdateTimePath());
				// The correction is the milliseconds since the last saved update; any error leaves
				// it zero.
				if (fileInfo.Exists && DateTime.TryParse(File.ReadAllText(fileInfo.FullName), out var dt))
					result = (long) (DateTime.UtcNow - dt).TotalMilliseconds;
			}
			catch { }
			return result;
		}

		private static string GetWatchDogUpdateTimePath()
		{
			return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
				TargetServiceProvider.CompanyName, TargetServiceProvider.AppName, "Client",
				"LastWatchDogUpdateTime");
		}

		public static bool ExistService()
		{
			bool result = false;
			using (var serviceController = new ServiceController(TargetServiceProvider.ServiceName))
			{
				try
				{
					// A service counts as existing if its display name can be read and is
					// non-empty; a lookup error means false.
					result = !string.IsNullOrEmpty(serviceController.DisplayName);
				}
				catch
				{
				}
			}
			return result;
		}

		public static ServiceControllerStatus GetStatusService()
		{
			// Stopped is also the answer when the status cannot be read, so Check then tries to
			// start the service.
			ServiceControllerStatus result = ServiceControllerStatus.Stopped;
			using (var serviceController = new ServiceController(TargetServiceProvider.ServiceName))
			{
				try
				{
					result = serviceController.Status;
				}
				catch
				{
				}
			}
			return result;
		}

		public static void StartService()
		{
			try
			{
				Tools.WriteMessageToWinEventLog("Starting " + TargetServiceProvider.ServiceName);
				if (ExistService())
				{
					SimpleStartService();
				}
				else
				{
					CreateService();
					// The pause gives the newly created service time to register before it is
					// checked again.
					Thread.Sleep(2000);
					if (ExistService())
					{
						SimpleStartService();
					}
				}
			}
			catch (Exception e)
			{
				Tools.WriteErrorToWinEventLog(e);
			}
		}

		private static void SimpleStartService()
		{
			try
			{
				using (var serviceController = new ServiceController(TargetServiceProvider.ServiceName))
				{
					serviceController.Start();
				}
			}
			catch (Exception e)
			{
				Tools.WriteErrorToWinEventLog(e);
			}
		}

		public static void CreateService()
		{
			try
			{
				Tools.WriteMessageToWinEventLog("Creating " + TargetServiceProvider.ServiceName);
				string directoryName = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
				string fileName = Def.TargetServiceFileName;
				string sourcePath = Path.Combine(directoryName, fileName);
				// Quotes are removed so that no value can end its quoted sc.exe argument early.
				string serviceName = StripQuotes(TargetServiceProvider.ServiceName);
				string displayName = StripQuotes(TargetServiceProvider.DisplayName);
				string description = StripQuotes(TargetServiceProvider.Description);

				// runas asks for elevation; the two sc.exe commands are chained with & in one
				// cmd.exe call, creating the service and then setting its description.
				var psi = new ProcessStartInfo("cmd.exe")
				{
					Verb = "runas",
					Arguments = $"/c sc.exe create \"{serviceName}\" binPath= \"{sourcePath}\" " +
					            $"DisplayName= \"{displayName}\" & sc.exe description \"{serviceName}\" \"{description}\""
				};
				using (var process = Process.Start(psi))
				{
					process?.WaitForExit();
				}
			}
			catch (Exception e)
			{
				Tools.WriteErrorToWinEventLog(e);
			}
		}

		private static string StripQuotes(string value)
		{
			return value?.Replace("\"", string.Empty) ?? string.Empty;
		}
	}
}
