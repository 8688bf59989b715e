/*
 * Retries delegates under an impersonated identity and adds task and retry helpers. Each
 * TryWithSystemImpersonalization overload first runs the delegate as the current user. If a listed
 * exception type is thrown (or, in one overload, a predicate flags the result) and the process is
 * not SYSTEM, it calls DoWithSystemImpersonalization. That method impersonates
 * ApplicationContext.RootIdentity and returns false when none is set, in which case the original
 * exception is rethrown with its stack intact. TryWhileTimeSpan retries for a time span,
 * CreateTask and EvaluteResult wrap tasks, and LogExceptions flattens AggregateException.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Security.Principal;
using System.Threading.Tasks;
using NLog;
using Net.Tortevik.DorneDex.Tools.Security;

namespace Net.Tortevik.DorneDex.Tools.Task
{
	using Type = System.Type;
	using Task = System.Threading.Tasks.Task;

	public static class TaskTools
	{
		/// <summary>
		/// Raised by OnTaskError with a null sender, because the class is static.
		/// </summary>
		public static event EventHandler<ExceptionEventArgs> TaskError;

		private static void OnTaskError(AggregateException error)
		{
			TaskError?.Invoke(null, new ExceptionEventArgs(error));
		}

		/// <summary>
		/// Запустить метод с системными правами, если указанный тип ошибки возникает под идентификатором пользователя
		/// </summary>
		public static void TryWithSystemImpersonalization(Action action, params Type[] exceptionTypes)
		{
			Log.Debug("{0}. Begin.", nameof(TryWithSystemImpersonalization));
			try
			{
				action();
			}
			catch (Exception exception)
			{
				// A type matches when the exception is an instance of it or the GetInnerException
				// extension reports a match. A null or empty exceptionTypes never matches, so the
				// exception is rethrown unchanged.
				if (exceptionTypes?.Any(
				    x => x.IsInstanceOfType(exception) || exception.GetInnerException(x, out _)) == true)
				{
					var currentIdentity = WindowsIdentity.GetCurrent();
					// When the process already runs as SYSTEM, a retry would use the same account,
					// so the original failure is rethrown.
					if (currentIdentity.IsSystem)
					{
						Log.Debug("{0}. The process is running with SYSTEM account but failed to invoke the action. Throw the exception.",
						    nameof(TryWithSystemImpersonalization));
						throw;
					}

					Log.Debug("{0}. Invoke the action with system account.", nameof(TryWithSystemImpersonalization));
					// currentIdentity is passed on so the SYSTEM check is not repeated. A false
					// result means no RootIdentity was set, and the bare throw rethrows the first
					// exception. An exception thrown by the retried action propagates instead.
					if (DoWithSystemImpersonalization(action, currentIdentity))
					{
						Log.Debug("{0}. The action successfully invoked with root identity.",
						    nameof(TryWithSystemImpersonalization));
					}
					else
					{
						Log.Debug(
						    "{0}. Can't invoke the action with root identity. Throw the exception.",
						    nameof(TryWithSystemImpersonalization));
						throw;
					}
				}
				else
				{
					Log.Debug(
					    "{0}. The exception type is not expected: \"{1}\". Throw the exception.",
					    nameof(TryWithSystemImpersonalization),
					    exception.GetType());
					throw;
				}
			}
			Log.Debug("{0}. Return.", nameof(TryWithSystemImpersonalization));
		}

		/// <summary>
		/// Запустить метод с системными правами, если указанный тип ошибки возникает под идентификатором пользователя
		/// </summary>
		public static T TryWithSystemImpersonalization<T>(Func<T> func, params Type[] exceptionTypes)
		{
			Log.Debug("{0}. Begin.", nameof(TryWithSystemImpersonalization));
			T rez;
			try
			{
				rez = func();
			}
			catch (Exception exception)
			{
				if (exceptionTypes?.Any(
				    x => x.IsInstanceOfType(exception) || exception.GetInnerException(x, out _)) == true)
				{
					var currentIdentity = WindowsIdentity.GetCurrent();
					if (currentIdentity.IsSystem)
					{
						Log.Debug("{0}. The process is running with SYSTEM account but failed to invoke the action. Throw the exception.",
						    nameof(TryWithSystemImpersonalization));
						throw;
					}

					Log.Debug("{0}. Invoke the action with system account.", nameof(TryWithSystemImpersonalization));
					// No identity is passed here, so DoWithSystemImpersonalization reads it again.
					// rez receives the retried result, or default(T) just before the rethrow when
					// no root identity exists.
					if (DoWithSystemImpersonalization(func, out rez))
					{
						Log.Debug("{0}. The action successfully invoked with root identity.",
						    nameof(TryWithSystemImpersonalization));
					}
					else
					{
						Log.Debug(
						    "{0}. Can't invoke the action with root identity. Throw the exception.",
						    nameof(TryWithSystemImpersonalization));
						throw;
					}
				}
				else
				{
					Log.Debug(
					    "{0}. The exception type is not expected: \"{1}\". Throw the exception.",
					    nameof(TryWithSystemImpersonalization),
					    exception.GetType());
					throw;
				}
			}
			Log.Debug("{0}. Return: \"{1}\".", nameof(TryWithSystemImpersonalization), rez);
			return rez;
		}

		/// <summary>
		/// Запустить метод с системными правами
		/// </summary>
		public static T TryWithSystemImpersonalization<T>(Func<T> func, Func<T, bool> shouldCallWithParentImpersonalization)
		{
			Log.Debug("{0}. Begin.", nameof(TryWithSystemImpersonalization));
			T rez;
			try
			{
				rez = func();
				// This overload judges failure by the result, not by exceptions. Any exception
				// from func, from the predicate or from the retry goes straight to the catch and
				// is rethrown.
				if (shouldCallWithParentImpersonalization(rez))
				{
					var currentIdentity = WindowsIdentity.GetCurrent();
					if (currentIdentity.IsSystem)
					{
						Log.Debug("{0}. The process is running with SYSTEM account but failed to invoke the action.");
					}
					else
					{
						Log.Debug("{0}. Invoke the function with system account.", nameof(TryWithSystemImpersonalization));

						// When no RootIdentity is set, the out argument overwrites rez with
						// default(T), so the caller gets default rather than the first result.
						// When the process runs as SYSTEM, the first result is returned unchanged.
						if (DoWithSystemImpersonalization(func, out rez, currentIdentity))
						{
							Log.Debug("{0}. The function successfully invoked with SYSTEM account.", nameof(TryWithSystemImpersonalization));
						}
						else
						{
							Log.Debug("{0}. Can't invoke the function with root identity.", nameof(TryWithSystemImpersonalization));
						}
					}
				}
			}
			catch
			{
				Log.Debug("{0}. Failed to invoke the function.", nameof(TryWithSystemImpersonalization));
				throw;
			}
			Log.Debug("{0}. Return: \"{1}\".", nameof(TryWithSystemImpersonalization), rez);
			return rez;
		}

		/// <summary>
		/// Runs the action directly when the given or current identity is SYSTEM. Otherwise it
		/// impersonates ApplicationContext.RootIdentity, and the using block ends the impersonation
		/// even if the action throws. It returns false, without running the action, only when no
		/// root identity is stored.
		/// </summary>
		public static bool DoWithSystemImpersonalization(Action action,
		    WindowsIdentity currentWindowsIdentity = null)
		{
			currentWindowsIdentity = currentWindowsIdentity ?? WindowsIdentity.GetCurrent();
			
			if (currentWindowsIdentity.IsSystem)
			{
				//no need for additional action
				action();
				return true;
			}

			var rootIdentity = ApplicationContext.RootIdentity;
			if (rootIdentity is null)
				return false;

			using (rootIdentity.Impersonate())
			{
				action();
			}

			return true;
		}

		public static bool IsSystemImpersonalization(WindowsIdentity currentWindowsIdentity = null)
		{
			currentWindowsIdentity = currentWindowsIdentity ?? WindowsIdentity.GetCurrent();
			return currentWindowsIdentity.IsSystem;
		}

		/// <summary>
		/// Follows the same rule as the Action version, with the result delivered through arg; arg
		/// is default(T) whenever false is returned.
		/// </summary>
		public static bool DoWithSystemImpersonalization<T>(Func<T> func, out T arg,
			WindowsIdentity currentWindowsIdentity = null)
		{
			if (IsSystemImpersonalization(currentWindowsIdentity))
			{
				//no need for additional action
				arg = func();
				return true;
			}

			var rootIdentity = ApplicationContext.RootIdentity;
			if (rootIdentity is null)
			{
				arg = default;
				return false;
			}

			using (rootIdentity.Impersonate())
			{
				arg = func();
			}

			return true;
		}

		/// <summary>
		/// Запустить метод с системными правами, если указанный тип ошибки возникает под идентификатором пользователя
		/// </summary>
		public static void TryWithSystemImpersonalization<T>(Action<T> action, T arg, params Type[] exceptionTypes)
		{
			Log.Debug("{0}. Begin.", nameof(TryWithSystemImpersonalization));
			try
			{
				action(arg);
			}
			catch (Exception exception)
			{
				if (exceptionTypes?.Any(
					    x => x.IsInstanceOfType(exception) || exception.GetInnerException(x, out _)) == true)
				{
					var currentIdentity = WindowsIdentity.GetCurrent();
					if (currentIdentity.IsSystem)
					{
						Log.Debug("{0}. The process is running with SYSTEM account but failed to invoke the action. Throw the exception.",
							nameof(TryWithSystemImpersonalization));
						throw;
					}

					Log.Debug("{0}. Invoke the action with system account.", nameof(TryWithSystemImpersonalization));
					// The lambda captures arg, so the retry runs with the same argument as the
					// first call.
					if (DoWithSystemImpersonalization(() => action(arg)))
					{
						Log.Debug("{0}. The action successfully invoked with root identity.",
							nameof(TryWithSystemImpersonalization));
					}
					else
					{
						Log.Debug(
							"{0}. Can't invoke the action with root identity. Throw the exception.",
							nameof(TryWithSystemImpersonalization));
						throw;
					}
				}
				else
				{
					Log.Debug(
						"{0}. The exception type is not expected: \"{1}\". Throw the exception.",
						nameof(TryWithSystemImpersonalization),
						exception.GetType());
					throw;
				}
			}

			Log.Debug("{0}. Return.", nameof(TryWithSystemImpersonalization));
		}

		/// <summary>
		/// Запустить метод с системными правами, если указанный тип ошибки возникает под идентификатором пользователя
		/// </summary>
		public static T TryWithSystemImpersonalization<T>(Func<T> func, Action<WindowsIdentity, T> doneImp, TimeSpan? timeout = null, params Type[] exceptionTypes)
		{
			Log.Debug("{0}. Begin.", nameof(TryWithSystemImpersonalization));
			T rez;
			try
			{
				rez = func();
			}
			catch (Exception exception)
			{
				if (exceptionTypes?.Any(
					    x => x.IsInstanceOfType(exception) || exception.GetInnerException(x, out _)) == true)
				{
					var currentUser = WindowsIdentity.GetCurrent();
					if (currentUser.IsSystem)
					{
						Log.Debug("{0}. The process is running with SYSTEM account but failed to invoke the action. Throw the exception.",
							nameof(TryWithSystemImpersonalization));
						throw;
					}

					Log.Debug("{0}. Invoke the action with system account.", nameof(TryWithSystemImpersonalization));

					T impRez = default;
					// The retry runs on a thread-pool thread so the caller can stop waiting.
					// WaitAny returns 0 only if the task finished within the timeout (default 2
					// minutes 30 seconds). GetResult then yields the bool, or rethrows what the
					// retried func threw. On timeout the original exception is rethrown while the
					// task keeps running and may still set impRez later.
					var impTask = Task.Run(() => DoWithSystemImpersonalization(func, out impRez));
					if (Task.WaitAny(new[] { impTask }, timeout ?? GetDefaultTimeout()) == 0 && impTask.GetAwaiter().GetResult())
					{
						rez = impRez;
						Log.Debug("{0}. The action successfully invoked with root identity.",
							nameof(TryWithSystemImpersonalization));
						// doneImp receives the identity that failed the first attempt, together
						// with the retried result.
						doneImp?.Invoke(currentUser, rez);
					}
					else
					{
						Log.Debug(
							"{0}. Can't invoke the action with root identity. Throw the exception.",
							nameof(TryWithSystemImpersonalization));
						throw;
					}
				}
				else
				{
					Log.Debug(
						"{0}. The exception type is not expected: \"{1}\". Throw the exception.",
						nameof(TryWithSystemImpersonalization),
						exception.GetType());
					throw;
				}
			}

			Log.Debug("{0}. Return: \"{1}\".", nameof(TryWithSystemImpersonalization), rez);
			return rez;
		}

		private static TimeSpan GetDefaultTimeout()
		{
			return new TimeSpan(0, 2, 30);
		}

		public static void LogExceptions(this AggregateException exception, Action<Exception> logAction)
		{
			// Flatten merges nested AggregateExceptions so that each leaf exception reaches
			// logAction; null entries are skipped.
			var exceptionFlatten = exception.Flatten();
			if (exceptionFlatten.InnerExceptions != null)
			{
				foreach(var e in exceptionFlatten.InnerExceptions.Where(x => null != x))
					logAction(e);
			}
			else
				logAction(exception);
		}


		/// <summary>
		/// Calls action until it succeeds or retryLimit has elapsed, logging each failure and
		/// sleeping 500 ms between attempts. With no retryValidation every exception is retried; a
		/// validator that returns false rethrows at once. Example: a 2 s limit and an action that
		/// always fails give about four attempts before the last exception is thrown. A zero or
		/// negative limit never runs the action and returns normally.
		/// </summary>
		public static void TryWhileTimeSpan(Action action, TimeSpan retryLimit, Func<(Exception innerException, TimeSpan timespan), bool> retryValidation = null)
		{
			Log.Debug("{0}. Begin. RetryLimit: \"{1}\".", nameof(TryWhileTimeSpan), retryLimit);
			Exception exception = null;

			var stopWatch = new Stopwatch();
			stopWatch.Start();

			try
			{
				while (stopWatch.Elapsed < retryLimit)
				{
					try
					{
						action();
						return;
					}
					catch (Exception ex)
					{
						Log.Error(ex, nameof(TryWhileTimeSpan));

						if (retryValidation?.Invoke((ex, stopWatch.Elapsed)) ?? true)
						{
							Log.Debug("{0}. Retry. Elapsed: \"{1}\"; TimeLimit: \"{2}\".", nameof(TryWhileTimeSpan), stopWatch.Elapsed, retryLimit);
							exception = ex;
							System.Threading.Thread.Sleep(500);
						}
						else
						{
							throw;
						}
					}
				}
			}
			finally
			{
				stopWatch.Stop();
			}

			if (null != exception)
			{
				Log.Debug("{0}. Rethrow the exception.", nameof(TryWhileTimeSpan));

				// Reached only after time ran out with every attempt failing; the last failure is
				// thrown from here.
				throw exception;
			}
			else
			{
				Log.Debug("{0}. Return.", nameof(TryWhileTimeSpan));
			}
		}

		/// <summary>
		/// Returns an unstarted task, so the caller must call Start. onExecutionError runs in a
		/// continuation only when the task faults, and it receives the task's AggregateException.
		/// </summary>
		public static Task CreateTask(Action action, Action<AggregateException> onExecutionError)
		{
			var task = new Task(action);
			task.ContinueWith(task1 =>
				{
					if (null != task1.Exception)
					{
						onExecutionError(task1.Exception);
					}
				},
				TaskContinuationOptions.OnlyOnFaulted);
			return task;
		}

		/// <summary>
		/// Blocks the caller until t completes, then returns t.Result.
		/// </summary>
		public static T EvaluteResult<T>(this Task<T> t)
		{
			Exception ex = null;
			t.ContinueWith(task =>
			    {
				    if (null != task.Exception)
				    {
					    ex = task.Exception;
				    }
			    },
			    TaskContinuationOptions.OnlyOnFaulted);
			t.Wait();
			if (null != ex)
			{
				throw ex;
			}
			return t.Result;
		}

		private static Logger Log => LogManager.GetCurrentClassLogger();
	}
}
