/*
 * Runs a job's before-backup, after-backup or maintenance scripts one at a time, each on its own
 * task, and leaves SQL execution and the final CanExecute decision to derived classes. RunScripts
 * filters entries by backup type, applies the security settings, logs a start message, then waits
 * on the task built by CreateTask, bounded by the entry's timeout when it has one. Inside the
 * task, RunScript impersonates the job credentials and dispatches by script type: a single command
 * line goes straight to cmd.exe, while several lines are first written to a temporary .bat file. A
 * running command-line script stores its Process in ScriptRunInfo.ExtendedData, which is how the
 * continuation of a faulted task can kill it. A failing script either ends the run, when its entry
 * has StopOnFailed, or is logged as a warning before the next script starts.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using System.Collections.Generic;
using Net.Tortevik.DorneDex.Defs.Communication;
using Net.Tortevik.DorneDex.Defs.Model;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Net.Tortevik.DorneDex.Job.Core.Scripting.Ext;
using NLog;
using Logger = NLog.Logger;
using TaskTools = Net.Tortevik.DorneDex.Tools.Task.TaskTools;
using Net.Tortevik.DorneDex.Provider.Context;
using Net.Tortevik.DorneDex.Provider.Business;
using Net.Tortevik.DorneDex.Client.Resources.Data;
using Net.Tortevik.DorneDex.Tools;
using Net.Tortevik.DorneDex.Tools.Wcf;
using Net.Tortevik.DorneDex.Tools.Task;
using Net.Tortevik.DorneDex.Defs.Service;
using Net.Tortevik.DorneDex.Log.Core;
using Net.Tortevik.DorneDex.Job.Business;
using Net.Tortevik.DorneDex.Job.Business.CustomException;
using Net.Tortevik.DorneDex.Messages.Data;
using Net.Tortevik.DorneDex.Defs.Messages;
using Net.Tortevik.DorneDex.Defs.Native;

namespace Net.Tortevik.DorneDex.Job.Core.Scripting
{
	public abstract class ScriptExecutorBase : IScriptExecutor
	{
		/// <summary>
		/// Runs the entries in list order and blocks until each one finishes or times out. It
		/// returns early, without error, once the job run has a close code. Only the failure of a
		/// StopOnFailed entry propagates to the caller.
		/// </summary>
		public void RunScripts(ScriptsLaunchInfo scriptsLaunchInfo)
		{
			// Entries with no backup types run for every backup; otherwise one of their types must
			// equal the current backup's ObjectType. The query is lazy, so the foreach below is
			// what evaluates it.
			var scriptEntries = scriptsLaunchInfo.ScriptEntries.Where(x => !x.BackupTypes.Any() || x.BackupTypes.Any(x1 => x1.BackupType == scriptsLaunchInfo.JobRunInfo.BackupType.ObjectType));
			// security settings
			AppSecuritySettingsInfo securityInfo = GetSecurityInfo();
			// Both checks scan all entries, before the backup-type filter, and log one error for
			// each disallowed script type. They do not stop the run; the loop below skips those
			// entries instead.
			if (!securityInfo.AllowRunningSystemScripts)
			{
				// check job has disallowed scripts
				if (scriptsLaunchInfo.ScriptEntries.Any(x => x.CommandScript.ScriptType == ScriptType.CommandLine))
				{
					scriptsLaunchInfo.JobRunInfo.Logger.LogError(nameof(MessageResource.Job_CommandLineScriptDisabled));
				}
			}
			if (!securityInfo.AllowRunningDBMSScripts)
			{
				// check job has disallowed scripts
				if (scriptsLaunchInfo.ScriptEntries.Any(x => x.CommandScript.ScriptType == ScriptType.Sql))
				{
					scriptsLaunchInfo.JobRunInfo.Logger.LogError(nameof(MessageResource.Job_SqlScriptDisabled));
				}
			}
			// run all scripts
			foreach (var scriptEntry in scriptEntries)
			{
				// check if job abort
				if (scriptsLaunchInfo.JobRunInfo.ProcessCloseCode != null)
					return;
				// check security settings
				switch (scriptEntry.CommandScript.ScriptType)
				{
					// Script types other than these two get no security check and go on to
					// CanExecute and RunScript.
					case ScriptType.CommandLine:
						if (!securityInfo.AllowRunningSystemScripts)
							continue; // security setting does not allow to execute this script, skip it
						break;
					case ScriptType.Sql:
						if (!securityInfo.AllowRunningDBMSScripts)
							continue; // security setting does not allow to execute this script, skip it
						break;
				}

				var commandScript = scriptEntry.CommandScript;
				// The derived class can reject an entry here, and a rejected entry is skipped
				// without any log message.
				if (CanExecute(commandScript))
				{
					// inform
					try
					{
						// log and show message
						var messageKey = scriptsLaunchInfo.Job.JobInfo.JobType switch
						{
							Business.Common.Job.JobType.Backup => scriptsLaunchInfo.ExecutionStep switch
							{
								ScriptExecutionStep.BeforeBackup => nameof(MessageResource.Job_RunScriptBeforeBackup1),
								ScriptExecutionStep.AfterBackup => nameof(MessageResource.Job_RunScriptAfterBackup1),
								_ => null
							},
							Business.Common.Job.JobType.Maintenance => nameof(MessageResource.Job_RunMaintenanceScript1),
							_ => null
						};
						// Backup jobs pick the before or after message by step, and maintenance
						// jobs use one message for either step. Any other job type or step leaves
						// the key null, so nothing is logged.
						if (!string.IsNullOrEmpty(messageKey))
						{
							scriptsLaunchInfo.JobRunInfo.Logger.LogInfo(messageKey, "Script", scriptEntry.GetScriptName());
						}

						// run task
						// run in separate task
						using var cancellationTokenSource = new CancellationTokenSource();
						// The same token goes into ScriptRunInfo, where the command-line loops
						// poll it, and to the task itself, so a script already running can see the
						// cancellation requested on timeout.
						var task = CreateTask(new ScriptRunInfo(scriptsLaunchInfo, scriptEntry, cancellationTokenSource.Token), cancellationTokenSource.Token);
						task.Start();
						// check timeout
						if (scriptEntry.Timeout != TimeSpan.Zero)
						{
							// wait for the task to run or timeout the job
							if (!task.Wait(scriptEntry.Timeout))
							{
								// cancell task
								cancellationTokenSource.Cancel();
								// throw error
								throw new TimeoutException($"The {scriptEntry.GetScriptName()} script has timed out.");
							}
						}
						else
						{
							// With a zero timeout the wait is unbounded, because nothing in this
							// method cancels this token before the task ends.
							task.Wait(cancellationTokenSource.Token);
						}
					}
					catch (Exception ex)
					{
						// Rethrowing ends RunScripts and skips all remaining entries; this applies
						// to a timeout as well.
						if (scriptEntry.StopOnFailed)
							throw;
						var messageEx = ex as DorneDexException;
						// A failure that is not a DorneDexException gets a generic job error code.
						ExceptionInfo err = messageEx?.Info ?? MessageResource.CreateJobExceptionInfo(1401, 1);
						// log and show message
						scriptsLaunchInfo.JobRunInfo.Logger.LogWarning(nameof(MessageResource.DorneDex_ScriptError3),
							"Code", err.ToString(),
							"Script", scriptEntry.GetScriptName(),
							"Error", ex.GetFullMessage(128, " > "));
					}
				}
			}
		}

		/// <summary>
		/// Creates task to execute.
		/// </summary>
		/// <returns>Created task.</returns>
		private Task CreateTask(ScriptRunInfo scriptRunInfo, CancellationToken cancellationToken)
		{
			// The ScriptRunInfo is passed as the task's state object, so the continuation reads
			// the same instance back from AsyncState, including the Process stored in
			// ExtendedData.
			var task = new Task(x =>
			{
				var scriptRunInfo = (ScriptRunInfo)x;
				RunScript(scriptRunInfo);
			}, scriptRunInfo, cancellationToken);
			// Runs only when the task ends Faulted. An OperationCanceledException raised for the
			// task's own cancelled token leaves the task Canceled, so no cancel handler runs in
			// that case. The method returns the script task, not this continuation.
			task.ContinueWith(x =>
			{
				var scriptRunInfo = (ScriptRunInfo)x.AsyncState;
				CancelScript(scriptRunInfo);
			}, TaskContinuationOptions.OnlyOnFaulted);
			return task;
		}

		/// <summary>
		/// With no user name the script runs under the current identity. Otherwise impersonation
		/// stays active until the switch returns or throws, and the using then disposes it.
		/// </summary>
		private void RunScript(ScriptRunInfo scriptRunInfo)
		{
			// get job credentials
			var jobCredentials = scriptRunInfo.Job.JobInfo.GetJobCredentials();
			var userName = jobCredentials?.UserName;
			var domain = jobCredentials?.Domain;
			var password = jobCredentials?.Password;
			using WindowsImpersonationContextFacade impersonationContext = string.IsNullOrEmpty(userName) ? null : new WindowsImpersonationContextFacade(domain, userName, password);
			// execute script
			switch (scriptRunInfo.ScriptEntry.CommandScript.ScriptType)
			{
				case ScriptType.CommandLine:
					DoRunCommandScript(scriptRunInfo);
					break;
				case ScriptType.Sql:
					DoRunSqlScript(scriptRunInfo);
					break;
				default:
					throw new InvalidOperationException($"Unhandled script type \"{scriptRunInfo.ScriptEntry.CommandScript.ScriptType}\".");
			}
		}

		#region Run script implementation

		/// <summary>
		/// Called only from the faulted-task continuation. Like RunScript, it throws on an unknown
		/// script type, and that exception stays inside the continuation task.
		/// </summary>
		private void CancelScript(ScriptRunInfo scriptRunInfo)
		{
			// execute script
			switch (scriptRunInfo.ScriptEntry.CommandScript.ScriptType)
			{
				case ScriptType.CommandLine:
					DoCancelCommandLineScript(scriptRunInfo);
					break;
				case ScriptType.Sql:
					DoCancelSqlScript(scriptRunInfo);
					break;
				default:
					throw new InvalidOperationException($"Unhandled script type \"{scriptRunInfo.ScriptEntry.CommandScript.ScriptType}\".");
			}
		}

		private void DoRunCommandScript(ScriptRunInfo scriptRunInfo)
		{
			// A script of exactly one line is passed inline to cmd.exe /C, while zero or several
			// lines go through a temporary batch file.
			var (outString, errString, exitCode) = scriptRunInfo.ScriptEntry.CommandScript.Text.Count == 1
				? DoRunCommandLineScript(scriptRunInfo)
				: DoRunCommandLinesScript(scriptRunInfo);
			scriptRunInfo.JobRunInfo.Logger.LogInfo(nameof(MessageResource.Job_ScriptOutput2),
				"Script", scriptRunInfo.ScriptEntry.GetScriptName(),
				"ExitCode", exitCode.ToString(CultureInfo.InvariantCulture));
			// A non-zero exit code fails the script with the collected standard error text.
			// Standard error text with exit code 0 only adds the warning below.
			if (exitCode != 0)
			{
				throw new InvalidOperationException(string.Format(Strings.Job_BatchScriptError2, exitCode, errString));
			}
			if (!string.IsNullOrEmpty(errString))
			{
				scriptRunInfo.JobRunInfo.Logger.LogWarning(nameof(MessageResource.Job_ScriptError2),
					"Script", scriptRunInfo.ScriptEntry.GetScriptName(),
					"Error", errString);
			}
		}

		/// <summary>
		/// Runs the batch file through cmd.exe and polls until the process exits, the script's
		/// token is cancelled or the job gets a close code. Unlike the single-line path, output
		/// lines go only to the debug log and the returned strings, not to the job logger.
		/// </summary>
		private static (string OutString, string ErrString, int ExitCode) DoRunCommandLinesScript(ScriptRunInfo scriptRunInfo)
		{
			Log.Debug("{0}. Begin. ExecutionStep: \"{1}\"; IsBackupSuccess: \"{2}\".", nameof(DoRunCommandLinesScript), scriptRunInfo.ExecutionStep, scriptRunInfo.IsBackupSuccess);
			var batFileInfo = CreateBatchFile(scriptRunInfo);
			var logger = scriptRunInfo.JobRunInfo.Logger;
			logger.BeginForcedSection();
			try
			{
				// cmd.exe output is decoded with the OEM code page of the system default locale,
				// which is read through GetSystemDefaultLCID.
				var startInfo = new ProcessStartInfo("cmd.exe") { Arguments = " /C \"" + batFileInfo.FullName + "\"", UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true, RedirectStandardInput = true, StandardErrorEncoding = Encoding.GetEncoding(CultureInfo.GetCultureInfo(GetSystemDefaultLCID()).TextInfo.OEMCodePage), StandardOutputEncoding = Encoding.GetEncoding(CultureInfo.GetCultureInfo(GetSystemDefaultLCID()).TextInfo.OEMCodePage), CreateNoWindow = true };
				// add environment variable
				startInfo.EnvironmentVariables[JobBackupTypeVariable] = scriptRunInfo.JobRunInfo.BackupType.VarName;
				// The success variable is set only after the backup. Convert.ToByte turns true
				// into 1 and false into 0, so a successful backup exports "1".
				if (scriptRunInfo.ExecutionStep == ScriptExecutionStep.AfterBackup)
					startInfo.EnvironmentVariables[JobBackupSuccessVariable] = Convert.ToByte(scriptRunInfo.IsBackupSuccess).ToString(CultureInfo.InvariantCulture);
				using (var process = new Process { StartInfo = startInfo, EnableRaisingEvents = true })
				{
					var errorLines = new List<string>();
					var outLines = new List<string>();
					// Both handlers run on other threads while the loop below waits, so these
					// lists fill during the wait. A null Data value marks the end of a stream and
					// is dropped.
					process.ErrorDataReceived += (sender, args) =>
					{
						if (args.Data != null)
						{
							Log.Debug("{0}. ErrorDataReceived: \"{1}\".", nameof(DoRunCommandLinesScript), args.Data);
							errorLines.Add(args.Data);
						}
					};
					process.OutputDataReceived += (sender, args) =>
					{
						if (args.Data != null)
						{
							Log.Debug("{0}. OutputDataReceived: \"{1}\".", nameof(DoRunCommandLinesScript), args.Data);
							outLines.Add(args.Data);
						}
					};
					process.Start();
					// Asynchronously read the standard output and error of the application.
					process.BeginOutputReadLine();
					process.BeginErrorReadLine();

					process.StandardInput.AutoFlush = true;
					try
					{
						// set process to extended data
						scriptRunInfo.ExtendedData = process;
						// wait for exit
						var token = scriptRunInfo.CancellationToken;
						// ExtendedData is set before this loop so that DoCancelCommandLineScript
						// can find the process and kill it. Each pass checks the token first, then
						// the job close code, then waits up to 250 ms.
						while (!process.HasExited)
						{
							// check cancellation first
							token.ThrowIfCancellationRequested();
							// check job state
							if (scriptRunInfo.JobRunInfo.ProcessCloseCode != null)
							{
								throw new JobCancelledException(scriptRunInfo.JobRunInfo.ProcessCloseCode.Value);
							}
							process.WaitForExit(250);
						}

						// After exit, this 50 ms pause lets the asynchronous readers deliver
						// remaining lines before reading is cancelled. Lines arriving later are
						// not collected.
						Thread.Sleep(50);
						// cancel processs read
						process.CancelOutputRead();
						process.CancelErrorRead();

						var errString = string.Join(Environment.NewLine, errorLines);
						var outString = string.Join(Environment.NewLine, outLines);
						var exitCode = process.ExitCode;
						Log.Debug("{0}. Windows batch script has finished. ExitCode: \"{1}\".", nameof(DoRunCommandLinesScript), exitCode);
						Log.Debug("{0}. StandardOutput: \"{1}\".", nameof(DoRunCommandLinesScript), outString);
						Log.Debug("{0}. StandardError: \"{1}\".", nameof(DoRunCommandLinesScript), errString);

						var result = (OutString: outString, ErrString: errString, ExitCode: exitCode);
						Log.Debug("{0}. Return: \"{1}\".", nameof(DoRunCommandLinesScript), result);
						return result;
					}
					catch (Exception ex)
					{
						Log.Error(ex, "{0}. Script process error.", nameof(DoRunCommandLinesScript));
						// abnormal process exit, kill 
						try
						{
							// On cancellation, job close or any other failure, the process is
							// killed if it is still running. A failing kill is only logged, so the
							// original exception is rethrown unchanged.
							if (!process.HasExited)
							{
								process.Kill();
							}
						}
						catch (Exception killEx)
						{
							Log.Error(killEx, "{0}. Failed to kill the process.", nameof(DoRunCommandLinesScript));
						}
						throw;
					}
				}
			}
			finally
			{
				// Runs on success and failure alike: it ends the forced log section and deletes
				// the batch file through TaskTools.TryWithSystemImpersonalization.
				logger.EndForcedSection();
				// delete file
				Log.Debug("{0}. Deleting .bat file... File: \"{1}\".", nameof(DoRunCommandLinesScript), batFileInfo.FullName);
				TaskTools.TryWithSystemImpersonalization(() =>
				{
					if (File.Exists(batFileInfo.FullName))
					{
						File.Delete(batFileInfo.FullName);
					}
				});
			}
		}

		/// <summary>
		/// Path.GetRandomFileName supplies a random name without creating any file; only its name is
		/// used here. For example, "a1b2c3d4.e5f" becomes "a1b2c3d4.bat" under
		/// TempFolder\ProducerName\ProductName.
		/// </summary>
		private static FileInfo CreateBatchFile(ScriptRunInfo scriptRunInfo)
		{
			const string windowsCommandFileExtension = ".bat";
			IProductInfo productInfo = ProductInfo.ProductProvider.ProductInfo;
			// The full path below starts at JobRunInfo.TempFolder, or at the user temp path when
			// that is null.
			var tempFileName = Path.GetFileName(Path.ChangeExtension(Path.GetRandomFileName(), windowsCommandFileExtension));
			// get temp file path
			var batFileInfo = new FileInfo(Path.Combine(scriptRunInfo.JobRunInfo.TempFolder ?? Path.GetTempPath(), productInfo.ProducerName, productInfo.ProductName, tempFileName));
			Log.Debug("{0}. Creating command file... File: \"{1}\".", nameof(CreateBatchFile), batFileInfo.FullName);
			try
			{
				// remove if any
				if (File.Exists(batFileInfo.FullName))
				{
					// Any existing file at the path is removed first, and CreateDirectory creates
					// the whole missing folder chain.
					File.Delete(batFileInfo.FullName);
				}
				// create folder if any
				if (!Directory.Exists(batFileInfo.DirectoryName))
				{
					Directory.CreateDirectory(batFileInfo.DirectoryName);
				}
				// write data
				var data = scriptRunInfo.ScriptEntry.CommandScript.Text;
				Log.Debug("{0}. Writting content into command file... Content: \"{1}\".", nameof(CreateBatchFile), data);
				// Each script line becomes one line of the file. Any failure here is logged and
				// rethrown, so no FileInfo is returned.
				File.WriteAllLines(batFileInfo.FullName, data);
			}
			catch (Exception ex)
			{
				Log.Error(ex, nameof(CreateBatchFile));
				throw;
			}
			return batFileInfo;
		}

		/// <summary>
		/// Passes the script's first line, wrapped in double quotes, as the argument of cmd.exe /C.
		/// Every output line goes to the job logger as it arrives: standard error as errors and
		/// standard output as info.
		/// </summary>
		private static (string OutString, string ErrString, int ExitCode) DoRunCommandLineScript(ScriptRunInfo scriptRunInfo)
		{
			Log.Debug("{0}. Begin. ExecutionStep: \"{1}\"; IsBackupSuccess: \"{2}\".", nameof(DoRunCommandLineScript), scriptRunInfo.ExecutionStep, scriptRunInfo.IsBackupSuccess);
			// get code page
			var codePage = CultureInfo.GetCultureInfo(GetSystemDefaultLCID()).TextInfo.OEMCodePage;
			var startInfo = new ProcessStartInfo("cmd.exe") { Arguments = " /C \"" + scriptRunInfo.ScriptEntry.CommandScript.Text.FirstOrDefault() + "\"", UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true, RedirectStandardInput = true, StandardErrorEncoding = Encoding.GetEncoding(codePage), StandardOutputEncoding = Encoding.GetEncoding(codePage), CreateNoWindow = true };
			// add environment variable
			startInfo.EnvironmentVariables[JobBackupTypeVariable] = scriptRunInfo.JobRunInfo.BackupType.VarName;
			if (scriptRunInfo.ExecutionStep == ScriptExecutionStep.AfterBackup)
				startInfo.EnvironmentVariables[JobBackupSuccessVariable] = Convert.ToByte(scriptRunInfo.IsBackupSuccess).ToString(CultureInfo.InvariantCulture);
			Log.Debug("{0}. Running windows batch script... FileName: \"{1}\"; Arguments: \"{2}\".", nameof(DoRunCommandLineScript), startInfo.FileName, startInfo.Arguments);
			using (var process = new Process
			{
				StartInfo = startInfo
			})
			{
				// force message not to send to client
				var logger = scriptRunInfo.JobRunInfo.Logger;
				logger.BeginForcedSection();
				var errorLines = new List<string>();
				var outLines = new List<string>();
				// A logger failure inside a handler is caught and written only to the debug log,
				// so it does not escape the handler.
				process.ErrorDataReceived += (sender, args) =>
				{
					if (args.Data != null)
					{
						Log.Debug("{0}. ErrorDataReceived: \"{1}\".", nameof(DoRunCommandLineScript), args.Data);
						errorLines.Add(args.Data);
						try
						{
							logger.LogError(nameof(MessageResource.Job_BatchScriptOut2), "Text", args.Data);
						}
						catch (Exception ex)
						{
							Log.Error(ex, "{0}. ErrorDataReceived exception.", nameof(DoRunCommandLineScript));
						}
					}
				};
				process.OutputDataReceived += (sender, args) =>
				{
					if (args.Data != null)
					{
						Log.Debug("{0}. OutputDataReceived: \"{1}\".", nameof(DoRunCommandLineScript), args.Data);
						outLines.Add(args.Data);
						try
						{
							logger.LogInfo(nameof(MessageResource.Job_BatchScriptOut2), "Text", args.Data);
						}
						catch (Exception ex)
						{
							Log.Error(ex, "{0}. OutputDataReceived exception.", nameof(DoRunCommandLineScript));
						}
					}
				};
				process.Start();
				// Asynchronously read the standard output and error of the application.
				process.BeginOutputReadLine();
				process.BeginErrorReadLine();

				process.StandardInput.AutoFlush = true;
				try
				{
					// set process to extended data
					scriptRunInfo.ExtendedData = process;
					// wait for exit
					var token = scriptRunInfo.CancellationToken;
					// Polls with Thread.Sleep instead of WaitForExit, checking the token and then
					// the job close code every 250 ms.
					while (!process.HasExited)
					{
						// check cancellation first
						token.ThrowIfCancellationRequested();
						// check job state
						if (scriptRunInfo.JobRunInfo.ProcessCloseCode != null)
						{
							throw new JobCancelledException(scriptRunInfo.JobRunInfo.ProcessCloseCode.Value);
						}
						Thread.Sleep(250);
					}

					// The process has already exited at this point; this wait, bounded at 30000
					// ms, comes before the reads are cancelled.
					process.WaitForExit(30000);
					// cancel processs read
					process.CancelOutputRead();
					process.CancelErrorRead();

					var errString = string.Join(Environment.NewLine, errorLines);
					var outString = string.Join(Environment.NewLine, outLines);
					var exitCode = process.ExitCode;
					Log.Debug("{0}. Windows batch script has finished. ExitCode: \"{1}\".", nameof(DoRunCommandLineScript), exitCode);
					Log.Debug("{0}. StandardOutput: \"{1}\".", nameof(DoRunCommandLineScript), outString);
					Log.Debug("{0}. StandardError: \"{1}\".", nameof(DoRunCommandLineScript), errString);

					var result = (OutString: outString, ErrString: errString, ExitCode: exitCode);
					Log.Debug("{0}. Return: \"{1}\".", nameof(DoRunCommandLineScript), result);
					return result;
				}
				catch (Exception ex)
				{
					Log.Error(ex, "{0}. Script process error.", nameof(DoRunCommandLineScript));
					// abnormal process exit, kill 
					try
					{
						if (!process.HasExited)
						{
							process.Kill();
						}
					}
					catch (Exception killEx)
					{
						Log.Error(killEx, "{0}. Failed to kill the process.", nameof(DoRunCommandLineScript));
					}
					throw;
				}
				finally
				{
					// The forced section began before Start, so it ends here whether the script
					// succeeded, failed or was cancelled.
					logger.EndForcedSection();
				}
			}
		}

		/// <summary>
		/// Kills the Process that the command-line runners stored in ExtendedData. If nothing is
		/// stored yet or the process has exited, nothing happens, and a failing Kill is only
		/// logged.
		/// </summary>
		protected virtual void DoCancelCommandLineScript(ScriptRunInfo scriptRunInfo)
		{
			Log.Debug("{0}. Begin. ScriptRunInfo: \"{1}\".", nameof(DoCancelCommandLineScript), scriptRunInfo);
			// cancel process
			var process = scriptRunInfo.ExtendedData as Process;
			try
			{
				if (process != null && !process.HasExited)
				{
					process.Kill();
				}
			}
			catch (Exception ex)
			{
				Log.Error(ex, nameof(DoCancelCommandLineScript));
			}
			Log.Debug("{0}. Return.", nameof(DoCancelCommandLineScript));
		}

		#endregion

		#region Helper methods

		/// <summary>
		/// Returns one flag per name. A flag is true when prefix+name+postfix appears,
		/// case-insensitive, in a non-empty line at or after that line's first prefix. With prefix
		/// and postfix "%", "echo %sqlbak_context%" marks DORNEDEX_CONTEXT. Duplicate names make
		/// ToDictionary throw, and empty names stay false.
		/// </summary>
		protected static Dictionary<string, bool> GetVariables(ScriptRunInfo scriptRunInfo, string prefix, string postfix, ICollection<string> names)
		{
			// Every name starts as false, including empty names, which the search below skips.
			var result = names.ToDictionary(x => x, x => false);

			var commandLines = scriptRunInfo.ScriptEntry.CommandScript.Text;
			if (commandLines != null && commandLines.Count > 0)
			{
				var fullNameMap = names.Where(x => !string.IsNullOrEmpty(x)).ToDictionary(x => x, x =>
				{
					var name = string.IsNullOrEmpty(prefix) ? x : prefix + x;
					if (!string.IsNullOrEmpty(postfix))
					{
						name += postfix;
					}
					return name;
				});
				foreach (var commandLine in commandLines.Where(x=>!string.IsNullOrEmpty(x)))
				{
					// With an empty prefix the search starts at index 0. A line without the prefix
					// is skipped, because no full name containing the prefix can occur in it.
					var prefixIndex = string.IsNullOrEmpty(prefix) ? 0 : commandLine.IndexOf(prefix, 0, StringComparison.CurrentCultureIgnoreCase);
					if (prefixIndex >= 0)
					{
						foreach (var fullName in fullNameMap)
						{
							if (commandLine.IndexOf(fullName.Value, prefixIndex, StringComparison.CurrentCultureIgnoreCase) >= 0)
							{
								result[fullName.Key] = true;
							}
						}
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Unlike GetVariables, this searches for the full name from the start of every non-null
		/// line and stops at the first match. For example, prefix "%", postfix "%" and name "X"
		/// give "%X%", which "echo %x%" matches because case is ignored. When prefix, name and
		/// postfix are all empty, the full name is empty and any non-null line matches.
		/// </summary>
		protected static bool HasVariable(ScriptRunInfo scriptRunInfo, string prefix, string postfix, string name)
		{
			var result = false;

			var commandLines = scriptRunInfo.ScriptEntry.CommandScript.Text;
			if (commandLines != null && commandLines.Count > 0)
			{
				var fullName = string.IsNullOrEmpty(prefix) ? name : prefix + name;
				if (!string.IsNullOrEmpty(postfix))
				{
					fullName += postfix;
				}
				foreach (var commandLine in commandLines.Where(x=>x!=null))
				{
					var prefixIndex = commandLine.IndexOf(fullName, 0, StringComparison.CurrentCultureIgnoreCase);
					if (prefixIndex >= 0)
					{
						result = true;
						break;
					}
				}
			}

			return result;
		}

		private static AppSecuritySettingsInfo GetSecurityInfo()
		{
			// Reads the Security group of the application settings through the configuration
			// service; a result of any other type becomes null through the as cast.
			return LocalChannels.CreateConfigurationServiceFactory().UsingF((IConfigService x) => x.GetAppSettings(AppSettingsGroup.Security) as AppSecuritySettingsInfo, true, 3, 1000);
		}
		/// <summary>
		/// Each access asks NLog for a logger named after ScriptExecutorBase.
		/// </summary>
		private static NLog.Logger Log => LogManager.GetCurrentClassLogger();

		#endregion

		#region PInvoke

		/// <summary>
		/// Returns the Windows system default locale identifier. It is used only to pick the OEM
		/// code page for decoding cmd.exe output.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("kernel32.dll")]
        private static extern int GetSystemDefaultLCID();

		#endregion

		protected ScriptExecutorBase()
		{
		}

		/// <summary>
		/// Runs a Sql entry; RunScript calls it inside the script task after impersonation starts.
		/// </summary>
		protected abstract void DoRunSqlScript(ScriptRunInfo scriptRunInfo);
		/// <summary>
		/// CancelScript calls this when the task of a Sql entry faults.
		/// </summary>
		protected abstract void DoCancelSqlScript(ScriptRunInfo scriptRunInfo);
		/// <summary>
		/// Checked for each entry after the security checks; returning false skips the entry
		/// without logging.
		/// </summary>
		protected abstract bool CanExecute(ICommandScript commandScript);

		/// <summary>
		/// Holds 1 or 0 for the backup result and is exported to command-line scripts only in the
		/// after step.
		/// </summary>
		public const string JobBackupSuccessVariable = "DORNEDEX_JOB_SUCCESS";
		/// <summary>
		/// Holds the run's BackupType.VarName and is exported to every command-line script.
		/// </summary>
		public const string JobBackupTypeVariable = "DORNEDEX_BACKUP_TYPE";
		public const string JobContextVariable = "DORNEDEX_CONTEXT";
		public const string WindowsCommandFileExtension = ".bat";
	}
}
