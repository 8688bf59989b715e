/*
 * Restarts a Windows service by writing a batch script to a per-product temp folder, running it
 * with the "runas" verb, and awaiting its exit. The script stops the service only if the model
 * reports it running, waits, and then starts it with sc.exe. The service name is escaped before it
 * goes inside quotes. The script is deleted in a finally block, and a failed delete is logged.
 * WaitForExitAsync turns the Process.Exited event into a cancellable task.
 */
using Net.Tortevik.DorneDex.Provider.Context;
using NLog;
using DorneDex.App.Context.Model.Service;
using System;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;

namespace DorneDex.App.Context.Controller
{
  /// <summary>
  /// NT service controller.
  /// </summary>
  internal static class NtServiceController
  {
    /// <summary>
    /// Restart NT service.
    /// </summary>
    /// <param name="ntService">NT servce links to restart.</param>
    /// <param name="ct">Cancellation token.</param>
    internal static async Task RestartNtServiceAsync(NtServiceModel ntService, CancellationToken ct = default(CancellationToken))
    {
      string tempDir = Path.GetTempPath();
      Net.Tortevik.DorneDex.Provider.Business.IProductInfo p = ProductInfo.ProductProvider.ProductInfo;
      // Builds a folder of the form <temp>\ProducerName\ProductName.
      tempDir = Path.Combine(tempDir, p.ProducerName, p.ProductName);
      if (!Directory.Exists(tempDir))
        Directory.CreateDirectory(tempDir);
      FileInfo batFile = new FileInfo(Path.Combine(tempDir, "start-nt-service.bat"));
      // This check runs before the try block, so a cancel here writes nothing and deletes nothing.
      ct.ThrowIfCancellationRequested();
      try
      {
        string serviceName = EscapeBatchArgument(ntService.ServiceName);
        using (FileStream fs = batFile.OpenWrite())
        using (StreamWriter sw = new StreamWriter(fs))
        {
          sw.WriteLine("@echo off");
          // A service that is not running only gets the start command.
          if (ntService.ServiceStatus == ServiceControllerStatus.Running)
          {
            sw.WriteLine("@echo Stop \"" + serviceName + "\" Windows service.");
            sw.WriteLine("sc.exe stop \"" + serviceName + "\"");
            // Gives the stop five seconds before the start is sent.
            sw.WriteLine("timeout /t 5");
          }
          sw.WriteLine("@echo Start \"" + serviceName + "\" Windows service.");
          sw.WriteLine("sc.exe start \"" + serviceName + "\"");
          sw.WriteLine("@echo   ----------------------------");
          sw.WriteLine("@echo  ^| You can close this window. ^|");
          sw.WriteLine("@echo   ----------------------------");
          // Keeps the window open for up to 60 seconds. The awaited task ends only when the window
          // closes.
          sw.WriteLine("timeout /t 60");
        }
        ProcessStartInfo psi = new ProcessStartInfo(batFile.FullName)
        {
          Verb = "runas"
        };
        using (Process process = Process.Start(psi))
          await process.WaitForExitAsync(ct);
      }
      finally
      {
        try
        {
          batFile.Delete();
        }
        catch (Exception e)
        {
          Log.Error(e, nameof(RestartNtServiceAsync));
        }
      }
    }

    /// <summary>
    /// Makes a value safe to place inside a quoted batch file argument.
    /// </summary>
    /// <param name="value">Value.</param>
    private static string EscapeBatchArgument(string value)
    {
      if (value == null)
        return null;
      // For example, My"Svc% becomes MySvc%%. Removing quotes keeps the name inside one quoted
      // argument, and doubling % stops the batch file from expanding variables.
      return value.Replace("\"", string.Empty).Replace("%", "%%");
    }

    private static async Task WaitForExitAsync(this Process process, CancellationToken ct = default(CancellationToken))
    {
      // Continuations run asynchronously, not inline on the thread that raises Exited.
      TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
      EventHandler exitedHandler = (sender, e) => tcs.TrySetResult(true);
      // Exited is raised only when EnableRaisingEvents is true.
      process.EnableRaisingEvents = true;
      process.Exited += exitedHandler;
      try
      {
        // Checking after subscribing catches a process that has already exited.
        if (process.HasExited)
          return;
        // A cancel ends the await with TaskCanceledException.
        using (ct.Register(() => tcs.TrySetCanceled()))
          await tcs.Task
            .ConfigureAwait(false);
      }
      finally
      {
        process.Exited -= exitedHandler;
      }
    }

    /// <summary>
    /// Logger.
    /// </summary>
    private static Logger Log
    {
      get { return LogManager.GetCurrentClassLogger(); }
    }
  }
}
