/*
 * Starts the watchdog either as a console loop, when the command line contains -console, or under
 * the Windows service manager.
 */
using System;
using System.Linq;
using System.ServiceProcess;

namespace DorneDex.WatchDogService
{
	internal static class Program
	{
		public static bool IsConsoleMode;

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		private static void Main()
		{
			IsConsoleMode = Environment.GetCommandLineArgs().Contains("-console");
			if (IsConsoleMode)
			{
				using (var cts = new System.Threading.CancellationTokenSource())
				{
					System.Threading.Tasks.Task task = WatchDogHandler.RunGuarding(null, cts.Token);
					// RunGuarding returns an unstarted task, so it must be started here before
					// waiting on it.
					task.Start();
					task.Wait();
				}
			}
			else
			{
				ServiceBase.Run(new ServiceBase[]
				{
					new WatchDogService()
				});
			}
		}
	}
}
