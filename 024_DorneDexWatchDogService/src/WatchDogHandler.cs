/*
 * Runs the guarding loop: every five seconds it checks two stopwatches, restarting or installing
 * the target every 5 minutes and launching the updater about every 60 minutes, but only while the
 * target is stopped. Both actions branch on a console flag read from a config file: in console
 * mode the target is handled as a plain process, otherwise through the service manager. IsCancel
 * and the cancellation token both end the loop, and waiting on the token's handle lets
 * cancellation cut the five-second pause short.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;

namespace DorneDex.WatchDogService
{
	public static class WatchDogHandler
	{
		private static bool? _isConsoleMode;

		public static bool IsConsoleMode
		{
			get
			{
				if (!_isConsoleMode.HasValue)
				{
					_isConsoleMode = GetIsConsoleMode();
				}

				return _isConsoleMode.Value;
			}
		}

		/// <summary>
		/// Console mode here means a line reading exactly Mode=Console in the config file next to
		/// the executable; it is separate from Program.IsConsoleMode, which only governs console
		/// logging.
		/// </summary>
		private static bool GetIsConsoleMode()
		{
			try
			{
				var fileInfo = new FileInfo(Path.Combine(Tools.AppFolderPath, "DorneDex.WatchDogService.config"));
				return fileInfo.Exists && File.ReadAllLines(fileInfo.FullName)
					.Any(s =>
					{
						string[] a = s.Split('=');
						return a.Length == 2 && a[0] == "Mode" && a[1] == "Console";
					});
			}
			catch
			{
				return false;
			}
		}

		public static bool IsCancel { get; set; }

		public static Task RunGuarding(WatchDogService itself, CancellationToken ct)
		{
			var task = new Task(() =>
			{
				var stopWatchCheck = new Stopwatch();
				var stopWatchUpdate = new Stopwatch();
				stopWatchCheck.Start();
				stopWatchUpdate.Start();

				// The first update comes sooner when one ran recently: if the last saved update
				// was 20 minutes ago, correction is 1,200,000 ms and the update fires after 40
				// minutes; it is zeroed after that run, so later runs wait the full hour.
				long corrcetion = WatchDogHelper.GetCorrectionUpdateInverval();
				TimeSpan delay = TimeSpan.FromSeconds(Def.SurveyTimeoutSec);

				while (!IsCancel && !ct.IsCancellationRequested)
				{
					// The target check first runs once 5 minutes have passed, not at start.
					if (stopWatchCheck.ElapsedMilliseconds > Def.SurveyTargetServiceCheckTimeout)
					{
						Check(itself);
						stopWatchCheck.Restart();
					}

					if (stopWatchUpdate.ElapsedMilliseconds > Def.SurveyTargetServiceUpdateTimeout - corrcetion)
					{
						CheckUpdate();
						stopWatchUpdate.Restart();
						corrcetion = 0;
						WatchDogHelper.SaveUpdateTime();
					}
					ct.WaitHandle.WaitOne(delay);
				}
			}, ct);
			// Only a faulted loop is reported; a cancelled or completed task is ignored.
			task.ContinueWith(s =>
			{
				if (s.Exception != null)
				{
					Tools.WriteErrorToWinEventLog(s.Exception);
				}
			}, TaskContinuationOptions.OnlyOnFaulted);
			return task;
		}

		private static void CheckUpdate()
		{
			Logging("Checking for update...");

			try
			{
				string updateToken = GetUpdateToken();

				if (IsConsoleMode)
				{
					// The updater runs only while the target process is absent, and this branch
					// waits for it to exit.
					if (Process.GetProcessesByName(Def.TargetServiceProcessName).Length == 0)
					{
						string args = "/quickcheck /noerr -urlargs " + updateToken;
						string path = Path.Combine(Tools.AppFolderPath, Def.WyUpdateFileName);
						using (var process = Process.Start(path, args))
						{
							process?.WaitForExit();
						}
					}
				}
				else
				{
					if (WatchDogHelper.ExistService())
					{
						if (WatchDogHelper.GetStatusService() == ServiceControllerStatus.Stopped)
						{
							string args = "/quickcheck /noerr -urlargs " + updateToken;
							string path = Path.Combine(Tools.AppFolderPath, Def.WyUpdateFileName);
							using (Process.Start(path, args))
							{
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				Tools.WriteErrorToWinEventLog(e);
			}

			Logging("Check for update finished.");
		}

		private static string GetUpdateToken()
		{
			string result = null;
			var info = new FileInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
				TargetServiceProvider.CompanyName, TargetServiceProvider.AppName, "Client", "ClientKey"));
			if (info.Exists)
			{
				string clientKey = File.ReadAllText(info.FullName);
				if (string.IsNullOrEmpty(clientKey) == false)
				{
					// Example: key ab with FolderUpdate x becomes UTF-8 ab|x and Base64 YWJ8eA==;
					// for the SQLBackupAndFTP app name the key alone is encoded as UTF-16. A
					// missing or empty key file gives unknowAppKey.
					result = Convert.ToBase64String(TargetServiceProvider.AppName == "SQLBackupAndFTP" 
						? System.Text.Encoding.Unicode.GetBytes(clientKey) 
						: System.Text.Encoding.UTF8.GetBytes($"{clientKey}|{TargetServiceProvider.FolderUpdate}"));
				}
			}
			return result ?? "unknowAppKey";
		}

		private static void Check(WatchDogService itself)
		{
			Logging("Check service...");
			try
			{
				if (IsConsoleMode)
				{
					if (Process.GetProcessesByName(Def.TargetServiceProcessName).Length == 0)
					{
						string path = Path.Combine(Tools.AppFolderPath, Def.TargetServiceFileName);
						Process.Start(path, "-console");
					}
				}
				else
				{
					if (WatchDogHelper.ExistService())
					{
						switch (WatchDogHelper.GetStatusService())
						{
							case ServiceControllerStatus.Stopped:
								WatchDogHelper.StartService();
								break;
							// A running target makes the watchdog stop its own service.
							case ServiceControllerStatus.Running:
								StopItself(itself);
								break;
						}
					}
					else
					{
						WatchDogHelper.CreateService();
						if (WatchDogHelper.ExistService())
						{
							WatchDogHelper.StartService();
						}
					}
				}
			}
			catch (Exception e)
			{
				Tools.WriteErrorToWinEventLog(e);
			}
			Logging("Check service. Done.");
		}

		private static void StopItself(WatchDogService itself)
		{
			try
			{
				// Stop runs on a pool task; the process is exited only if Stop throws.
				Task.Factory.StartNew(itself.Stop)
					.ContinueWith(_ =>
					{
						try
						{
							Environment.Exit(0);
						}
						catch
						{
						}
					}, TaskContinuationOptions.OnlyOnFaulted);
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
