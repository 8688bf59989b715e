using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;
using DorneDex.WatchDogService;
using Xunit;

namespace Tests.WatchDog
{
	public class WatchDogTests
	{
		static WatchDogTests()
		{
			// The program's folder comes from its entry assembly, which the test host lacks: give it the one
			// the watchdog's exe has.
			typeof(DorneDex.WatchDogService.Tools).GetField("_appFolderPath", BindingFlags.NonPublic | BindingFlags.Static)
				.SetValue(null, Path.GetDirectoryName(typeof(WatchDogHandler).Assembly.Location));
		}

		// The five-minute check of RunGuarding's loop.
		private static void Check() =>
			typeof(WatchDogHandler).GetMethod("Check", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { null });

		private static string[] WaitForStarts(string pidFile, int count)
		{
			for (int i = 0; i < 100 && (!File.Exists(pidFile) || File.ReadAllLines(pidFile).Length < count); i++)
				Thread.Sleep(100);
			return File.Exists(pidFile) ? File.ReadAllLines(pidFile) : new string[0];
		}

		[Fact]
		public void Check_StartsTheStoppedServiceAndLeavesTheRunningOne()
		{
			string dir = Path.Combine(Path.GetTempPath(), "wd-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			string exe = Path.Combine(dir, "fake-service"), pidFile = Path.Combine(dir, "pids");
			// Stands for the service's program: notes each start, then runs until killed.
			File.WriteAllText(exe, $"#!/bin/sh\necho $$ >> '{pidFile}'\nwhile :; do sleep 1; done\n");
			Process.Start("chmod", $"+x \"{exe}\"").WaitForExit();
			Environment.SetEnvironmentVariable(Stubs.ServiceProcess.ServiceController.EnvironmentVariable, exe);
			try
			{
				Assert.True(WatchDogHelper.ExistService());
				Assert.Equal(ServiceControllerStatus.Stopped, WatchDogHelper.GetStatusService());
				Check();
				Assert.Single(WaitForStarts(pidFile, 1));
				Assert.Equal(ServiceControllerStatus.Running, WatchDogHelper.GetStatusService());
				Check();
				Thread.Sleep(500);
				string first = Assert.Single(File.ReadAllLines(pidFile));

				Process.GetProcessById(int.Parse(first)).Kill();
				Thread.Sleep(300);
				Assert.Equal(ServiceControllerStatus.Stopped, WatchDogHelper.GetStatusService());
				Check();
				Assert.Equal(2, WaitForStarts(pidFile, 2).Length);
				Assert.Equal(ServiceControllerStatus.Running, WatchDogHelper.GetStatusService());
			}
			finally
			{
				Environment.SetEnvironmentVariable(Stubs.ServiceProcess.ServiceController.EnvironmentVariable, null);
				foreach (string pid in File.Exists(pidFile) ? File.ReadAllLines(pidFile) : new string[0])
					try { Process.GetProcessById(int.Parse(pid)).Kill(); } catch (ArgumentException) { }
				Directory.Delete(dir, true);
			}
		}

		[Fact]
		public void Check_WithTheServiceNotInstalled_TriesToCreateItAndGoesOn()
		{
			Environment.SetEnvironmentVariable(Stubs.ServiceProcess.ServiceController.EnvironmentVariable, "/nonexistent/DorneDex.Service.exe");
			try
			{
				Assert.False(WatchDogHelper.ExistService());
				Check();
				Assert.Equal(ServiceControllerStatus.Stopped, WatchDogHelper.GetStatusService());
			}
			finally
			{
				Environment.SetEnvironmentVariable(Stubs.ServiceProcess.ServiceController.EnvironmentVariable, null);
			}
		}

		[Theory]
		[InlineData(null, 0L)]
		[InlineData("garbage", 0L)]
		[InlineData(-40, 40 * 60 * 1000L)]
		[InlineData(0, 0L)]
		public void CorrectionUpdateInterval_IsTheTimeSinceTheLastSavedUpdate(object minutesAgo, long expected)
		{
			// Where SaveUpdateTime keeps the time: the service's client folder, made here when missing.
			string client = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
				TargetServiceProvider.CompanyName, TargetServiceProvider.AppName, "Client");
			string made = new[] { client, Path.GetDirectoryName(client), Path.GetDirectoryName(Path.GetDirectoryName(client)) }
				.LastOrDefault(d => !Directory.Exists(d));
			string file = Path.Combine(client, "LastWatchDogUpdateTime");
			Directory.CreateDirectory(client);
			try
			{
				if (minutesAgo is int minutes)
					File.WriteAllText(file, DateTime.UtcNow.AddMinutes(minutes).ToString());
				else if (minutesAgo is string text)
					File.WriteAllText(file, text);
				if (minutesAgo is 0)
					WatchDogHelper.SaveUpdateTime();

				Assert.InRange(WatchDogHelper.GetCorrectionUpdateInverval(), expected, expected + 5000);
			}
			finally
			{
				File.Delete(file);
				if (made != null)
					Directory.Delete(made, true);
			}
		}
	}
}
