/*
 * Watches a process found by its executable path and terminates it only if the same instance is
 * still running after a watch period. WaitAndKillIfUnchangedAsync resolves the path to a PID once.
 * It then keeps calling IsSameProcessInstance, which re-opens that PID and compares its main
 * module path; any exit or mismatch ends the watch without a kill. If the process survives,
 * TryTerminateProcessAsync checks identity again, asks it to close its main window, waits through
 * WaitForExitAsync and falls back to Process.Kill. No state is kept between calls, and every check
 * re-opens the process by PID.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using NLog;

namespace Tortevik.Net.DorneDex.Service.Context
{
  internal static class ProcessGuard
  {
    /// <summary>
    /// Returns ProcessNotRunningInitially, ProcessChangedOrExited, Killed or
    /// FailedToKill. Cancellation surfaces as an OperationCanceledException thrown from
    /// the polling delays.
    /// </summary>
    public static async Task<KillAfterStableResult> WaitAndKillIfUnchangedAsync(
            string exePath,
            TimeSpan watchDuration,
            TimeSpan pollInterval,
            TimeSpan gracefulWaitTimeout,
            CancellationToken cancellationToken = default)
    {
      Log.Debug("{0}. Begin. ExePath: \"{1}\"; WatchDuration: \"{2}\"; PollInterval: \"{3}\"; GracefulWaitTimeout: \"{4}\".",
        nameof(WaitAndKillIfUnchangedAsync),
        exePath,
        watchDuration,
        pollInterval,
        gracefulWaitTimeout);

      // Normalising here gives every later path comparison the same absolute form; a relative path
      // is resolved against the current directory.
      exePath = Path.GetFullPath(exePath);

      // Only the first matching process is watched; if several instances run from the same path,
      // the others are ignored.
      var pid = FindProcessIdByPath(exePath);

      KillAfterStableResult? result = null;

      if (!pid.HasValue)
      {
        Log.Debug("{0}. No process found for the specified executable path. ExePath: \"{1}\".",
          nameof(WaitAndKillIfUnchangedAsync),
          exePath);

        result = KillAfterStableResult.ProcessNotRunningInitially;
      }
      else
      {
        var processId = pid.Value;

        var stopwatch = Stopwatch.StartNew();

        try
        {
          // The delay runs before each check, so the last poll can overshoot watchDuration by up
          // to one pollInterval: with watchDuration 10 s and pollInterval 3 s, checks happen near
          // 3, 6, 9 and 12 s. A zero watchDuration skips the loop and goes straight to the final
          // check below.
          while (stopwatch.Elapsed < watchDuration)
          {
            // An already cancelled token throws here without waiting, and nothing in this method
            // catches it.
            cancellationToken.ThrowIfCancellationRequested();
            await Task.Delay(pollInterval, cancellationToken);

            Log.Trace("{0}. Monitoring process. PID: \"{1}\"; Elapsed: \"{2}\".",
              nameof(WaitAndKillIfUnchangedAsync),
              processId,
              stopwatch.Elapsed);

            // A false result covers exit, a PID now running another executable, and any error
            // reading the process; each of these stops the watch without a kill.
            if (IsSameProcessInstance(processId, exePath))
            {
              Log.Trace("{0}. Process is unchanged. PID: \"{1}\"; Elapsed: \"{2}\".",
                nameof(WaitAndKillIfUnchangedAsync),
                processId,
                stopwatch.Elapsed);
            }
            else
            {
              Log.Trace("{0}. Process has changed or exited. PID: \"{1}\"; Elapsed: \"{2}\".",
                nameof(WaitAndKillIfUnchangedAsync),
                processId,
                stopwatch.Elapsed);

              result = KillAfterStableResult.ProcessChangedOrExited;
              break;
            }
          }
        }
        finally
        {
          // Stops the stopwatch even when cancellation throws out of the loop.
          stopwatch.Stop();
        }

        // A null result here means the watch ran out of time without seeing a change.
        if (!result.HasValue)
        {
          // One more identity check closes the gap between the last poll and the kill attempt.
          if (IsSameProcessInstance(processId, exePath))
          {
            Log.Debug("{0}. Process remained unchanged for the entire watch duration. PID: \"{1}\"; Elapsed: \"{2}\".",
              nameof(WaitAndKillIfUnchangedAsync),
              processId,
              stopwatch.Elapsed);
          }
          else
          {
            Log.Debug("{0}. Process has changed or exited before attempting to kill. PID: \"{1}\"; Elapsed: \"{2}\".",
              nameof(WaitAndKillIfUnchangedAsync),
              processId,
              stopwatch.Elapsed);

            result = KillAfterStableResult.ProcessChangedOrExited;
          }

          if (!result.HasValue)
          {
            Log.Debug("{0}. Attempting to terminate process. PID: \"{1}\".",
              nameof(WaitAndKillIfUnchangedAsync),
              processId);

            // The token reaches the termination waits, so cancelling can abort after a close
            // request has already been sent.
            var isKilled = await TryTerminateProcessAsync(processId, exePath, gracefulWaitTimeout, cancellationToken);
            // FailedToKill covers several cases, because TryTerminateProcessAsync returns false
            // for each of them: a kill that did not end the process in time, a process that
            // changed just before termination, and an error.
            result = isKilled ? KillAfterStableResult.Killed : KillAfterStableResult.FailedToKill;
          }
        }
      }

      Log.Debug("{0}. Return: \"{1}\".",
        nameof(WaitAndKillIfUnchangedAsync),
        result);

      return result ?? throw new InvalidOperationException($"Failed to get value of {nameof(WaitAndKillIfUnchangedAsync)} function. Result is null.");
    }

    /// <summary>
    /// Matches by process name first and then by full main module path, ignoring case, and returns
    /// the first hit or null. The name is the file name without extension, e.g. "Tool" for
    /// C:\Apps\Tool.exe. Reading MainModule can throw, for example when access is denied; such
    /// processes are logged and skipped. The finally disposes every enumerated Process, including
    /// the matched one, since break still runs it.
    /// </summary>
    private static int? FindProcessIdByPath(string exePath)
    {
      Log.Debug("{0}. Begin. ExePath: \"{1}\".",
        nameof(FindProcessIdByPath),
        exePath);

      var fullPath = Path.GetFullPath(exePath);
      var processName = Path.GetFileNameWithoutExtension(fullPath);

      int? result = null;

      foreach (var proc in Process.GetProcessesByName(processName))
      {
        try
        {
          if (string.Equals(proc.MainModule?.FileName, fullPath, StringComparison.OrdinalIgnoreCase))
          {
            result = proc.Id;
            break;
          }
        }
        catch (Exception ex)
        {
          Log.Error(ex, "{0}. Error while accessing process information for PID {1}.",
            nameof(FindProcessIdByPath),
            proc.Id);
        }
        finally
        {
          proc.Dispose();
        }
      }

      Log.Debug("{0}. Return: \"{1}\".",
        nameof(FindProcessIdByPath),
        result);

      return result;
    }

    /// <summary>
    /// A PID counts as the same instance only when it still exists, has not exited and its main
    /// module path equals exePath ignoring case. GetProcessById throws when no process has that
    /// PID; that error, like any other, yields false instead of propagating.
    /// </summary>
    private static bool IsSameProcessInstance(int pid, string exePath)
    {
      Log.Debug("{0}. Begin. PID: \"{1}\"; ExePath: \"{2}\".",
        nameof(IsSameProcessInstance),
        pid,
        exePath);

      var fullPath = Path.GetFullPath(exePath);

      bool result;

      try
      {
        using (var process = Process.GetProcessById(pid))
        {
          if (process.HasExited)
          {
            Log.Debug("{0}. Process has already exited. PID: \"{1}\".",
              nameof(IsSameProcessInstance),
              pid);
            result = false;
          }
          else
          {
            // A null MainModule gives a null path, which never equals the non-null full path, so
            // the check fails.
            var actualPath = process.MainModule?.FileName;
            Log.Debug("{0}. Checking process executable path. PID: \"{1}\"; CurrentPath: \"{2}\"; FullPath: \"{3}\".",
              nameof(IsSameProcessInstance),
              pid,
              actualPath,
              fullPath);

            result = string.Equals(actualPath, fullPath, StringComparison.OrdinalIgnoreCase);
          }
        }
      }
      catch (Exception ex)
      {
        Log.Error(ex, "{0}. Error while verifying process instance.",
          nameof(IsSameProcessInstance));

        result = false;
      }

      Log.Debug("{0}. Return: \"{1}\".",
        nameof(IsSameProcessInstance),
        result);

      return result;
    }

    /// <summary>
    /// Returns true when the process is gone, whether it had already exited, closed gracefully or
    /// was killed. Returns false when its identity no longer matches or an error other than
    /// cancellation occurs.
    /// </summary>
    private static async Task<bool> TryTerminateProcessAsync(int pid, string exePath, TimeSpan gracefulWaitTimeout, CancellationToken cancellationToken = default)
    {
      Log.Debug("{0}. Begin. PID: \"{1}\"; ExePath: \"{2}\"; GracefulWaitTimeout: \"{3}\".",
        nameof(TryTerminateProcessAsync),
        pid,
        exePath,
        gracefulWaitTimeout);

      var fullPath = Path.GetFullPath(exePath);

      bool result;

      // Identity is checked again before opening the handle used for the close and the kill.
      if (IsSameProcessInstance(pid, fullPath))
      {
        try
        {
          using (var process = Process.GetProcessById(pid))
          {
            if (process.HasExited)
            {
              Log.Debug("{0}. Process has already exited before termination attempt. PID: \"{1}\".",
                nameof(TryTerminateProcessAsync),
                pid);
              result = true;
            }
            else
            {
              var exitedGracefully = false;
              try
              {
                // CloseMainWindow returns false when the process has no main window, so a
                // windowless process skips the graceful wait and goes straight to the kill path.
                if (process.CloseMainWindow())
                  exitedGracefully = await WaitForExitAsync(process, gracefulWaitTimeout, cancellationToken);
              }
              catch (Exception ex) when (!(ex is OperationCanceledException))
              {
                Log.Error(ex, "{0}. Error while attempting graceful shutdown.",
                  nameof(TryTerminateProcessAsync));
              }

              if (exitedGracefully)
              {
                Log.Debug("{0}. Process exited gracefully. PID: \"{1}\".",
                  nameof(TryTerminateProcessAsync),
                  pid);
                result = true;
              }
              else
              {
                // Checked again because the graceful wait may have lasted up to
                // gracefulWaitTimeout, long enough for the process to exit or the PID to be
                // reused.
                if (IsSameProcessInstance(pid, fullPath))
                {
                  Log.Debug("{0}. Process did not exit gracefully. Attempting to kill. PID: \"{1}\".",
                    nameof(TryTerminateProcessAsync),
                    pid);

                  process.Kill();

                  // The wait after Kill is fixed at 10 seconds; its return value is ignored and
                  // HasExited decides the result.
                  await WaitForExitAsync(process, TimeSpan.FromSeconds(10), cancellationToken);

                  result = process.HasExited;
                }
                else
                {
                  Log.Debug("{0}. Process has changed or exited before kill attempt. PID: \"{1}\".",
                    nameof(TryTerminateProcessAsync),
                    pid);
                  result = false;
                }
              }
            }
          }
        }
        catch (Exception ex) when (!(ex is OperationCanceledException))
        {
          Log.Error(ex, "{0}. Error while attempting to kill process.",
            nameof(TryTerminateProcessAsync));
          result = false;
        }
      }
      else
      {
        Log.Debug("{0}. Process has changed or exited before termination attempt. PID: \"{1}\".",
          nameof(TryTerminateProcessAsync),
          pid);
        result = false;
      }

      Log.Debug("{0}. Return: \"{1}\".",
        nameof(TryTerminateProcessAsync),
        result);

      return result;
    }

    /// <summary>
    /// Polls HasExited every 250 ms until the timeout and then checks once more; a 10 s timeout
    /// allows about 40 polls. An exception reading HasExited counts as exited. Cancellation throws
    /// from the token check or from the delay.
    /// </summary>
    private static async Task<bool> WaitForExitAsync(Process process, TimeSpan timeout, CancellationToken cancellationToken)
    {
      Log.Debug("{0}. Begin. PID: \"{1}\"; Timeout: \"{2}\".",
        nameof(WaitForExitAsync),
        process.Id,
        timeout);

      bool? result = null;

      var stopwatch = Stopwatch.StartNew();
      while (stopwatch.Elapsed < timeout)
      {
        cancellationToken.ThrowIfCancellationRequested();
        try
        {
          if (process.HasExited)
          {
            Log.Debug("{0}. Process has exited. PID: \"{1}\"; Elapsed: \"{2}\".",
              nameof(WaitForExitAsync),
              process.Id,
              stopwatch.Elapsed);
            result = true;
            break;
          }
          else
          {
            Log.Trace("{0}. Process is still running. PID: \"{1}\"; Elapsed: \"{2}\".",
              nameof(WaitForExitAsync),
              process.Id,
              stopwatch.Elapsed);
          }
        }
        catch (Exception ex)
        {
          Log.Error(ex, "{0}. Error while waiting for process exit.",
            nameof(WaitForExitAsync));
          result = true;
          break;
        }

        Log.Trace("{0}. Process is still running. PID: \"{1}\"; Elapsed: \"{2}\".",
          nameof(WaitForExitAsync),
          process.Id,
          stopwatch.Elapsed);

        await Task.Delay(250, cancellationToken);
      }

      // Reached only when the loop timed out without seeing an exit or an error.
      if (!result.HasValue)
      {
        try
        {
          result = process.HasExited;
          if (result.Value)
          {
            Log.Debug("{0}. Process has exited at the end of wait. PID: \"{1}\"; Elapsed: \"{2}\".",
              nameof(WaitForExitAsync),
              process.Id,
              stopwatch.Elapsed);
          }
          else
          {
            Log.Debug("{0}. Process is still running after timeout. PID: \"{1}\"; Elapsed: \"{2}\".",
              nameof(WaitForExitAsync),
              process.Id,
              stopwatch.Elapsed);
          }
        }
        catch (Exception ex)
        {
          Log.Error(ex, "{0}. Error while final check for process exit.",
            nameof(WaitForExitAsync));
          result = true;
        }
      }

      stopwatch.Stop();

      Log.Debug("{0}. Return: \"{1}\".",
        nameof(WaitForExitAsync),
        result);

      return result ?? throw new InvalidOperationException($"Failed to get value of {nameof(WaitForExitAsync)} function. Result is null.");
    }

    /// <summary>
    /// NLog resolves the logger on each access instead of caching it in a field.
    /// </summary>
    private static Logger Log => LogManager.GetCurrentClassLogger();
  }
}
