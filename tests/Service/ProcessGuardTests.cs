using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Tortevik.Net.DorneDex.Service.Context;
using Xunit;

namespace DorneDex.Tests.Service
{
	/// <summary>
	/// The service's guard over a program it updates: it ends the program only when the same
	/// instance still runs after the whole watch.
	/// </summary>
	public class ProcessGuardTests : IDisposable
	{
		private readonly string _folder = Path.Combine(Path.GetTempPath(), "svc-guard-" + Guid.NewGuid().ToString("N"));
		private readonly string _program;

		public ProcessGuardTests()
		{
			Directory.CreateDirectory(_folder);
			_program = Path.Combine(_folder, "guarded" + Guid.NewGuid().ToString("N").Substring(0, 6));
			// A copy of /bin/sleep under a random name, so the guard, which is given a path, sees
			// only the process this test starts. This needs /bin/sleep and chmod.
			File.Copy("/bin/sleep", _program);
			Process.Start("chmod", "+x " + _program).WaitForExit();
		}

		public void Dispose()
		{
			Directory.Delete(_folder, true);
		}

		/// <summary>
		/// Short times keep each test to a few seconds.
		/// </summary>
		private Task<KillAfterStableResult> Guard() =>
			ProcessGuard.WaitAndKillIfUnchangedAsync(_program, TimeSpan.FromSeconds(1), TimeSpan.FromMilliseconds(200), TimeSpan.FromSeconds(2));

		[Fact]
		public async Task AProgramThatKeepsRunningIsKilled()
		{
			using (var process = Process.Start(_program, "30"))
			{
				// Gives the process time to be running before the guard first looks.
				await Task.Delay(300);
				Assert.Equal(KillAfterStableResult.Killed, await Guard());
				// After the kill, "sleep 30" must be gone well before its 30 seconds.
				Assert.True(process.WaitForExit(5000));
			}
		}

		[Fact]
		public async Task AProgramThatEndsDuringTheWatchIsLeft()
		{
			// A 1.5 s sleep ends inside the 4 s watch, so the guard is expected to leave it.
			using (var process = Process.Start(_program, "1.5"))
			{
				await Task.Delay(100);
				Assert.Equal(KillAfterStableResult.ProcessChangedOrExited,
					await ProcessGuard.WaitAndKillIfUnchangedAsync(_program, TimeSpan.FromSeconds(4), TimeSpan.FromMilliseconds(200), TimeSpan.FromSeconds(6)));
				process.WaitForExit(5000);
			}
			// The process has exited, so a new guard finds nothing to watch.
			Assert.Equal(KillAfterStableResult.ProcessNotRunningInitially, await Guard());
		}
	}
}
