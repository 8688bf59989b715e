using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;
using DorneDex.WatchDogService;
using Xunit;
using ServiceControllerStandIn = Stubs.ServiceProcess.ServiceController;

namespace Tests.WatchDog
{
	public class WatchDogTests
	{
		// Stands for the watchdog's folder, where it looks for wyUpdate.exe and its config.
		private static readonly string AppFolder = Path.Combine(Path.GetTempPath(), "DorneDex.WatchDog.Tests");

		static WatchDogTests()
		{
			// The program's folder comes from its entry assembly, which the test host lacks.
			Directory.CreateDirectory(AppFolder);
			// If the private field is not found, GetField returns null and SetValue throws in the
			// type initializer, so every test in the class fails.
			typeof(DorneDex.WatchDogService.Tools).GetField("_appFolderPath", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, AppFolder);
		}

		// What RunGuarding's loop runs every five minutes (Check) and every hour (CheckUpdate).
		private static void Run(string method) =>
			typeof(WatchDogHandler).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static)
				.Invoke(null, method == "Check" ? new object[] { null } : new object[0]);

		/// <summary>A program that writes its pid and arguments as a line to <paramref name="log"/>, then runs until killed (or ends).</summary>
		private static string Program(string path, string log, bool keepRunning)
		{
			// $$ is the shell's own pid, so each logged line starts with the pid that cleanup and
			// the tests later parse. Without keepRunning the script exits right after logging.
			File.WriteAllText(path, $"#!/bin/sh\necho $$ \"$@\" >> '{log}'\n" + (keepRunning ? "while :; do sleep 1; done\n" : ""));
			// Waiting for chmod to finish keeps a caller from launching the script before it is
			// executable.
			Process.Start("chmod", $"+x \"{path}\"").WaitForExit();
			return path;
		}

		private static string[] WaitForLines(string file, int count)
		{
			// Polls every 100 ms for up to ten seconds until the file holds count lines. With
			// count 0 it returns at once, so callers can read what is there without waiting.
			for (int i = 0; i < 100 && count > 0 && (!File.Exists(file) || File.ReadAllLines(file).Length < count); i++)
				Thread.Sleep(100);
			// A file that never appeared gives an empty array, so the callers' length checks fail
			// instead of throwing.
			return File.Exists(file) ? File.ReadAllLines(file) : new string[0];
		}

		/// <summary>Runs <paramref name="body"/> with a fake service installed (not running) and the service's client folder made.</summary>
		private static void WithService(Action<string, string, string> body)
		{
			// A fresh folder per run keeps one run's start log and scripts apart from another's.
			string dir = Path.Combine(Path.GetTempPath(), "wd-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			string starts = Path.Combine(dir, "starts");
			// Its endless loop keeps the fake service Running until the script is killed.
			Environment.SetEnvironmentVariable(ServiceControllerStandIn.EnvironmentVariable, Program(Path.Combine(dir, "fake-service"), starts, true));
			// Where the watchdog keeps its update time and the service its client key.
			string client = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
				TargetServiceProvider.CompanyName, TargetServiceProvider.AppName, "Client");
			// Takes the outermost of the client folder and its two parents that does not exist
			// yet, so cleanup removes only what this run creates; null if all three exist.
			// Example: with only the company folder present, the AppName folder is picked. This
			// has to happen before CreateDirectory below.
			string made = new[] { client, Path.GetDirectoryName(client), Path.GetDirectoryName(Path.GetDirectoryName(client)) }.LastOrDefault(d => !Directory.Exists(d));
			Directory.CreateDirectory(client);
			try
			{
				body(dir, starts, client);
			}
			finally
			{
				Environment.SetEnvironmentVariable(ServiceControllerStandIn.EnvironmentVariable, null);
				// Each start line begins with a pid; killing them stops fake services the test
				// left running.
				foreach (string line in File.Exists(starts) ? File.ReadAllLines(starts) : new string[0])
					try { Process.GetProcessById(int.Parse(line.Split(' ')[0])).Kill(); } catch { /* ended already */ }
				Directory.Delete(dir, true);
				// These files are deleted one by one because the client folder may have existed
				// before and then stays.
				File.Delete(Path.Combine(client, "LastWatchDogUpdateTime"));
				File.Delete(Path.Combine(client, "ClientKey"));
				if (made != null)
					Directory.Delete(made, true);
			}
		}

		[Fact]
		public void Check_StartsTheStoppedServiceAndLeavesTheRunningOne() => WithService((dir, starts, client) =>
		{
			Assert.True(WatchDogHelper.ExistService());
			Assert.Equal(ServiceControllerStatus.Stopped, WatchDogHelper.GetStatusService());
			Run("Check");
			// One start must be logged, with arguments ending in -console.
			Assert.EndsWith(" -console", Assert.Single(WaitForLines(starts, 1)));
			Assert.Equal(ServiceControllerStatus.Running, WatchDogHelper.GetStatusService());
			Run("Check");
			// With the service running this Check must start nothing; the pause gives a wrong
			// start time to be logged before the count.
			Thread.Sleep(500);
			string first = Assert.Single(File.ReadAllLines(starts));

			// Killing the logged pid makes the service report Stopped, so the next Check must
			// start it again and log a second line.
			Process.GetProcessById(int.Parse(first.Split(' ')[0])).Kill();
			Thread.Sleep(300);
			Assert.Equal(ServiceControllerStatus.Stopped, WatchDogHelper.GetStatusService());
			Run("Check");
			Assert.Equal(2, WaitForLines(starts, 2).Length);
			Assert.Equal(ServiceControllerStatus.Running, WatchDogHelper.GetStatusService());
		});

		/// <summary>
		/// Finds pids whose /proc command line has exe among its NUL-separated arguments; processes
		/// that end or can't be read mid-scan are skipped.
		/// </summary>
		private static int[] Running(string exe) => Process.GetProcesses().Select(p => p.Id).Where(pid =>
		{
			try { return File.ReadAllText($"/proc/{pid}/cmdline").Split('\0').Contains(exe); } catch { return false; }
		}).ToArray();

		[Fact]
		public void Check_StartsTheRealServiceStopped_WhichRunsUntilStopOnItsInput()
		{
			string exe = Path.Combine(Path.GetDirectoryName(typeof(WatchDogTests).Assembly.Location), "Service.exe");
			// A random company name gives the real service data folders of its own.
			string company = "DorneDexWatchDog" + Guid.NewGuid().ToString("N").Substring(0, 8);
			string[] folders = new[] { Environment.SpecialFolder.CommonApplicationData, Environment.SpecialFolder.LocalApplicationData }
				.Select(x => Path.Combine(Environment.GetFolderPath(x), company)).ToArray();
			// The service inherits these from the watchdog: its own folders, this machine's web service, ports of its own.
			var settings = new[]
			{
				Tuple.Create(ServiceControllerStandIn.EnvironmentVariable, exe), Tuple.Create("MONO_IOMAP", "all"),
				Tuple.Create("DORNEDEX_COMPANYNAME", company), Tuple.Create("DORNEDEX_APPNAME", "Service"),
				Tuple.Create("DORNEDEX_SERVICEHOMEPAGE", "http://127.0.0.1:9"),
				Tuple.Create("DORNEDEX_NETPIPE_PORT_BASE", (6000 + new Random().Next(0, 21000)).ToString()),
				Tuple.Create("DORNEDEX_NETPIPE_PORT_RANGE", "5000")
			};
			// Saved so finally can restore every variable, including ones that were unset.
			var before = settings.Select(x => Environment.GetEnvironmentVariable(x.Item1)).ToArray();
			try
			{
				foreach (var x in settings)
					Environment.SetEnvironmentVariable(x.Item1, x.Item2);
				Assert.Equal(ServiceControllerStatus.Stopped, WatchDogHelper.GetStatusService());
				Run("Check");
				// Waits up to a minute for context.db to appear in either data folder, the sign
				// that the service has started.
				for (int i = 0; i < 600 && !folders.Any(x => File.Exists(Path.Combine(x, "Service", "context.db"))); i++)
					Thread.Sleep(100);
				Assert.Contains(folders, x => File.Exists(Path.Combine(x, "Service", "context.db")));
				// With nothing on its input it waits for a command, and the next check starts no other.
				Thread.Sleep(1000);
				Assert.Equal(ServiceControllerStatus.Running, WatchDogHelper.GetStatusService());
				// Exactly one process must run; its pid is kept to prove the next Check leaves it
				// alone.
				int service = Assert.Single(Running(exe));
				Run("Check");
				Thread.Sleep(1000);
				Assert.Equal(service, Assert.Single(Running(exe)));

				using (var input = new StreamWriter(new FileStream(ServiceControllerStandIn.ConsoleInput(exe), FileMode.Open, FileAccess.Write)))
					input.WriteLine("stop");
				for (int i = 0; i < 600 && WatchDogHelper.GetStatusService() == ServiceControllerStatus.Running; i++)
					Thread.Sleep(100);
				Assert.Equal(ServiceControllerStatus.Stopped, WatchDogHelper.GetStatusService());
			}
			finally
			{
				for (int i = 0; i < settings.Length; i++)
					Environment.SetEnvironmentVariable(settings[i].Item1, before[i]);
				foreach (int pid in Running(exe))
					try { Process.GetProcessById(pid).Kill(); } catch { /* ended already */ }
				File.Delete(ServiceControllerStandIn.ConsoleInput(exe));
				foreach (string folder in folders.Where(Directory.Exists))
					Directory.Delete(folder, true);
			}
		}

		[Fact]
		public void Check_WithTheServiceNotInstalled_TriesToCreateItAndGoesOn()
		{
			// A path that does not exist makes ExistService false.
			Environment.SetEnvironmentVariable(ServiceControllerStandIn.EnvironmentVariable, "/nonexistent/DorneDex.Service.exe");
			try
			{
				Assert.False(WatchDogHelper.ExistService());
				Run("Check");
				// Reaching this line shows Check did not throw, and the service stays Stopped.
				Assert.Equal(ServiceControllerStatus.Stopped, WatchDogHelper.GetStatusService());
			}
			finally
			{
				Environment.SetEnvironmentVariable(ServiceControllerStandIn.EnvironmentVariable, null);
			}
		}

		[Theory]
		[InlineData(null, false, "/quickcheck /noerr -urlargs unknowAppKey")]
		[InlineData("key-1", false, "/quickcheck /noerr -urlargs a2V5LTF8")]
		[InlineData("key-1", true, null)]
		public void CheckUpdate_RunsWyUpdateWithTheClientKeyOnlyWhileTheServiceIsStopped(string clientKey, bool running, string expectedArgs) => WithService((dir, starts, client) =>
		{
			// The app is not the one the update check names specially here, so the key goes as base64 of UTF-8 "key|FolderUpdate": "key-1|".
			if (clientKey != null)
				File.WriteAllText(Path.Combine(client, "ClientKey"), clientKey);
			if (running)
				WatchDogHelper.StartService();
			// CheckUpdate launches wyUpdate.exe from the application folder; this script logs its
			// arguments and exits.
			string updates = Path.Combine(dir, "updates"), wyUpdate = Program(Path.Combine(AppFolder, "wyUpdate.exe"), updates, false);
			try
			{
				// When running, waits for the service's start line so CheckUpdate sees it Running;
				// otherwise checks that nothing started.
				Assert.Equal(running ? 1 : 0, WaitForLines(starts, running ? 1 : 0).Length);
				Run("CheckUpdate");
				// With no run expected this returns at once, so the pause below gives a wrong
				// launch time to be logged. A logged line starts with the pid, so only the rest is
				// compared.
				string[] runs = WaitForLines(updates, expectedArgs == null ? 0 : 1);
				if (expectedArgs == null)
				{
					Thread.Sleep(500);
					Assert.False(File.Exists(updates));
				}
				else
					Assert.Equal(expectedArgs, Assert.Single(runs).Split(new[] { ' ' }, 2)[1]);
			}
			finally
			{
				File.Delete(wyUpdate);
			}
		});

		[Theory]
		[InlineData(null, 0L)]
		[InlineData("garbage", 0L)]
		[InlineData(-40, 40 * 60 * 1000L)]
		[InlineData(0, 0L)]
		public void CorrectionUpdateInterval_IsTheTimeSinceTheLastSavedUpdate(object minutesAgo, long expected) => WithService((dir, starts, client) =>
		{
			// -40 writes a time forty minutes ago, giving 40 × 60 × 1000 = 2,400,000 ms; a missing
			// or unparsable time gives 0.
			if (minutesAgo is int minutes)
				File.WriteAllText(Path.Combine(client, "LastWatchDogUpdateTime"), DateTime.UtcNow.AddMinutes(minutes).ToString());
			else if (minutesAgo is string text)
				File.WriteAllText(Path.Combine(client, "LastWatchDogUpdateTime"), text);
			// Case 0 also saves through SaveUpdateTime, so the interval right after is near zero.
			if (minutesAgo is 0)
				WatchDogHelper.SaveUpdateTime();
			// The 5000 ms upper margin allows for time passing during the test.
			Assert.InRange(WatchDogHelper.GetCorrectionUpdateInverval(), expected, expected + 5000);
		});
	}
}
