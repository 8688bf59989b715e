using NLog;
using System;
using System.Diagnostics;
using System.Linq;
using System.Security.Principal;
using System.Threading.Tasks;

namespace Net.Tortevik.DorneDex.Tools
{
    public static class TaskTools
    {
        public static event EventHandler<ExceptionEventArgs> TaskError;

        /// <summary>
        /// Handlers receive a null sender, because the event is static.
        /// </summary>
        private static void OnTaskError(AggregateException error)
        {
            TaskError?.Invoke(null, new ExceptionEventArgs(error));
        }



        /// <summary>
        /// Runs action in another task and waits for results
        /// </summary>
        public static void RunTaskAndWait(Action action, TimeSpan? timeout = null)
        {
            Exception exception = null;
            var task = new System.Threading.Tasks.Task(action);
            // OnlyOnFaulted means this continuation never runs after success or cancellation, so
            // the error event is raised only for real faults, once per faulted task.
            task.ContinueWith(t =>
            {
                if (t.Exception != null)
                {
                    exception = t.Exception;

                    Logger.Error(t.Exception, "{0}. Continue on Exception", nameof(RunTaskAndWait));
                    OnTaskError(t.Exception);
                }
            }, TaskContinuationOptions.OnlyOnFaulted);

            task.Start();
            // The default limit is 2 minutes 30 seconds. Wait returns false on timeout, and a
            // TimeoutException is then thrown while the task keeps running.
            if (!task.Wait(timeout ?? GetDefaultTimeout()))
            {
                throw new TimeoutException(nameof(RunTaskAndWait));
            }

            // Task.Wait rethrows a fault as an AggregateException, so this check only runs after a
            // successful wait. The captured exception may still be null because the continuation is
            // scheduled separately.
            if (task.Exception != null || exception != null)
            {
                // A faulted task's own Exception is preferred; the continuation's copy is only a
                // fallback, and both are the same AggregateException instance.
                throw (task.Exception ?? exception);
            }
        }

        /// <summary>
        /// Runs action in another task and waits for results
        /// </summary>
        public static void RunTaskAndWait<T>(Action<T> action, T arg, TimeSpan? timeout = null)
        {
            Exception exception = null;
            var task = new System.Threading.Tasks.Task(() => action(arg));
            task.ContinueWith(t =>
            {
                if (t.Exception != null)
                {
                    exception = t.Exception;

                    Logger.Error(t.Exception, "{0}. Continue on Exception", nameof(RunTaskAndWait));
                    OnTaskError(t.Exception);
                }
            }, TaskContinuationOptions.OnlyOnFaulted);

            task.Start();
            if (!task.Wait(timeout ?? GetDefaultTimeout()))
            {
                throw new TimeoutException(nameof(RunTaskAndWait));
            }

            if (task.Exception != null || exception != null)
            {
                throw (task.Exception ?? exception);
            }
        }

        public static T RunTaskAndWait<T>(Func<T> func, TimeSpan? timeout = null)
        {
            Exception exception = null;
            var task = new Task<T>(func);
            task.ContinueWith(t =>
            {
                if (t.Exception != null)
                {
                    exception = t.Exception;

                    Logger.Error(t.Exception, "{0}. Continue on Exception", nameof(RunTaskAndWait));
                    OnTaskError(t.Exception);
                }
            }, TaskContinuationOptions.OnlyOnFaulted);

            task.Start();
            if (!task.Wait(timeout ?? GetDefaultTimeout()))
            {
                throw new TimeoutException(nameof(RunTaskAndWait));
            }

            if (task.Exception != null || exception != null)
            {
                throw (task.Exception ?? exception);
            }

            // Result is read only after the wait has completed within the limit.
            return task.Result;
        }

        /// <summary>
        /// Tries to execute action with current identity. If the exception matches one of the given types, then tries to execute
        /// under parent identity saved in <see cref="Security.ApplicationContext.RootIdentity"/>
        /// </summary>
        public static void TryWithParentImpersonalization(Action action, TimeSpan? timeout = null, params System.Type[] exceptionTypes)
        {
            try
            {
                action.Invoke();
            }
            catch (Exception e)
            {
                // Only the exception and its direct inner exception are tested; a match deeper in
                // the chain is not retried. A null or empty type list always rethrows.
                if (exceptionTypes != null && exceptionTypes.Any(x => x.IsInstanceOfType(e)
                    || (e.InnerException != null && x.IsInstanceOfType(e.InnerException))))
                {
                    var currentWindowsIdentity = WindowsIdentity.GetCurrent();
                    // Under LocalSystem the call is not retried, because impersonating the saved
                    // account would drop the system rights.
                    if (!currentWindowsIdentity.IsSystem)
                    {
                        // The retry runs synchronously on this thread, ignoring timeout, and a
                        // second failure propagates with no further retry.
                        DoWithParentImpersonalization(action, currentWindowsIdentity);
                    }
                    else
                    {
                        throw;
                    }
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Tries to execute func with current identity. If the exception matches one of the given types, then tries to execute
        /// under parent identity saved in <see cref="Security.ApplicationContext.RootIdentity"/>
        /// </summary>
        public static T TryWithParentImpersonalization<T>(Func<T> func, TimeSpan? timeout = null, params System.Type[] exceptionTypes)
        {
            try
            {
                return func();
            }
            catch (Exception e)
            {
                if (exceptionTypes != null && exceptionTypes.Any(x => x.IsInstanceOfType(e)
                    || (e.InnerException != null && x.IsInstanceOfType(e.InnerException))))
                {
                    var currentWindowsIdentity = WindowsIdentity.GetCurrent();
                    if (!currentWindowsIdentity.IsSystem)
                    {
                        return DoWithParentImpersonalization(func, currentWindowsIdentity);
                    }
                    else
                    {
                        throw;
                    }
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Runs an action under parent identity saved in <see cref="Net.Tortevik.DorneDex.Tools.Security.ApplicationContext.RootIdentity"/>
        /// </summary>
        /// <param name="action">Action to perform.</param>
        /// <param name="currentWindowsIdentity">Current running identity</param>
        public static void DoWithParentImpersonalization(Action action, WindowsIdentity currentWindowsIdentity = null)
        {
            // LocalSystem and a missing saved identity both run the action under the current
            // identity, so callers cannot tell whether impersonation took place.
            if (!(currentWindowsIdentity ?? WindowsIdentity.GetCurrent()).IsSystem)
            {

                var rootWindowsIdentity = Net.Tortevik.DorneDex.Tools.Security.ApplicationContext.RootIdentity;
                if(rootWindowsIdentity != null)
                {
                    // Disposing the context reverts the thread to its previous identity even when
                    // the action throws, so the saved account never stays on this thread.
                    using (rootWindowsIdentity.Impersonate())
                    {
                        action();
                    }
                }
                else
                {
                    action();
                }
            }
            else
            {
                action();
            }
        }

        /// <summary>
        /// Runs an func under parent identity saved in <see cref="Net.Tortevik.DorneDex.Tools.Security.ApplicationContext.RootIdentity"/>
        /// </summary>
        /// <param name="func">Func to perform.</param>
        /// <param name="currentWindowsIdentity">Current running identity</param>
        public static T DoWithParentImpersonalization<T>(Func<T> func, WindowsIdentity currentWindowsIdentity = null)
        {
            T res;
            if (!(currentWindowsIdentity ?? WindowsIdentity.GetCurrent()).IsSystem)
            {
                var rootWindowsIdentity = Net.Tortevik.DorneDex.Tools.Security.ApplicationContext.RootIdentity;
                if (rootWindowsIdentity != null)
                {
                    using (rootWindowsIdentity.Impersonate())
                    {
                        res = func();
                    }
                }
                else
                {
                    res = func();
                }
            }
            else
            {
                res = func();
            }
            return res;
        }

        /// <summary>
        /// Tries to execute action with current identity. If the exception matches one of the given types, then tries to execute
        /// under parent identity saved in <see cref="Security.ApplicationContext.RootIdentity"/>. Needs other action for impersonalized
        /// exceptions.
        /// </summary>
        public static void TryWithParentImpersonalization(Action action, Action<WindowsIdentity> doneImp, TimeSpan? timeout = null, params System.Type[] exceptionTypes)
        {
            try
            {
                action.Invoke();
            }
            catch (Exception e)
            {
                if (exceptionTypes != null && exceptionTypes.Any(x => x.IsInstanceOfType(e)
                    || (e.InnerException != null && x.IsInstanceOfType(e.InnerException))))
                {
                    var currentWindowsIdentity = WindowsIdentity.GetCurrent();
                    if (!currentWindowsIdentity.IsSystem)
                    {
                        var rootWindowsIdentity = Net.Tortevik.DorneDex.Tools.Security.ApplicationContext.RootIdentity;
                        if (rootWindowsIdentity != null)
                        {
                            using (rootWindowsIdentity.Impersonate())
                            {
                                action();
                                // doneImp runs inside the impersonation scope and only after the
                                // retried action succeeds; it receives the identity that was
                                // current before impersonation.
                                doneImp?.Invoke(currentWindowsIdentity);
                            }
                        }
                        else
                        {
                            // With no saved identity, the retry runs on a background task under
                            // the current identity, limited by timeout, and doneImp is not called.
                            RunTaskAndWait(action, timeout);
                        }
                    }
                    else
                    {
                        throw;
                    }
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Tries to execute action with current identity. If the exception matches one of the given types, then tries to execute
        /// under parent identity saved in <see cref="Security.ApplicationContext.RootIdentity"/>
        /// </summary>
        public static void TryWithParentImpersonalization<T>(Action<T> action, T arg, TimeSpan? timeout = null, params System.Type[] exceptionTypes)
        {
            try
            {
                action.Invoke(arg);
            }
            catch (Exception e)
            {
                if (exceptionTypes != null && exceptionTypes.Any(x => x.IsInstanceOfType(e)
                    || (e.InnerException != null && x.IsInstanceOfType(e.InnerException))))
                {
                    var currentWindowsIdentity = WindowsIdentity.GetCurrent();
                    if (!currentWindowsIdentity.IsSystem)
                    {
                        var rootWindowsIdentity = Net.Tortevik.DorneDex.Tools.Security.ApplicationContext.RootIdentity;
                        if (rootWindowsIdentity != null)
                        {
                            using (rootWindowsIdentity.Impersonate())
                            {
                                action(arg);
                            }
                        }
                        else
                        {
                            // Same fallback as the action overload: with no saved identity, the
                            // second attempt runs on a task with the time limit.
                            RunTaskAndWait(action, arg, timeout);
                        }
                    }
                    else
                    {
                        throw;
                    }
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Tries to execute func with current identity. If the exception matches one of the given types, then tries to execute
        /// under parent identity saved in <see cref="Security.ApplicationContext.RootIdentity"/>. Needs other action for impersonalized
        /// exceptions.
        /// </summary>
        public static T TryWithParentImpersonalization<T>(Func<T> func, Action<WindowsIdentity, T> doneImp, TimeSpan? timeout = null, params System.Type[] exceptionTypes)
        {
            T res;
            try
            {
                res = func.Invoke();
            }
            catch (Exception e)
            {
                //Check if the exception is cancellation
                for (Exception cur = e; cur != null; cur = cur.InnerException)
                {
                    if(cur is OperationCanceledException)
                    {
                        throw;
                    }
                }

                if (exceptionTypes != null && exceptionTypes.Any(x => x.IsInstanceOfType(e)
                    || (e.InnerException != null && x.IsInstanceOfType(e.InnerException))))
                {
                    var currentWindowsIdentity = WindowsIdentity.GetCurrent();
                    if (!currentWindowsIdentity.IsSystem)
                    {
                        var rootWindowsIdentity = Net.Tortevik.DorneDex.Tools.Security.ApplicationContext.RootIdentity;
                        if (rootWindowsIdentity != null)
                        {
                            using (rootWindowsIdentity.Impersonate())
                            {
                                res = func();
                                doneImp?.Invoke(currentWindowsIdentity, res);
                            }
                        }
                        else
                        {
                            // The task fallback throws a TimeoutException when timeout elapses.
                            res = RunTaskAndWait(func, timeout);
                        }
                    }
                    else
                    {
                        throw;
                    }
                }
                else
                {
                    throw;
                }
            }
            return res;
        }

        private static TimeSpan GetDefaultTimeout()
        {
            return new TimeSpan(0, 2, 30);
        }

        public static void LogExceptions(this AggregateException exception, Action<Exception> logAction)
        {
            // Flatten merges nested AggregateExceptions, so logAction receives each leaf exception
            // once and never an aggregate wrapper.
            var ex = exception.Flatten();
            if (ex.InnerExceptions != null)
            {
                foreach (var e in ex.InnerExceptions.Where(x => x != null))
                {
                    logAction(e);
                }
            }
            else
            {
                // InnerExceptions of a flattened aggregate is never null, so this branch is a
                // fallback that logs the aggregate itself.
                logAction(exception);
            }
        }

        /// <summary>
        /// Retries the action until it succeeds or the time span elapses.
        /// </summary>
        /// <param name="trySpan">Time duration for retry actions.</param>
        public static void TryWhileTimeSpan(Action action, TimeSpan trySpan, Func<Exception, bool> retryValidation = null)
        {
            Logger.Debug("{0}. Try action: {1}", nameof(TryWhileTimeSpan), trySpan);
            var sw = new Stopwatch();
            sw.Start();

            Exception ex = null;
            // Elapsed time is checked only between attempts, so one slow attempt can run past
            // trySpan. A zero or negative span makes no attempt and returns without throwing.
            while (sw.Elapsed < trySpan)
            {
                try
                {
                    action.Invoke();
                    return;
                }
                catch (Exception e)
                {
                    Logger.Error(e, nameof(TryWhileTimeSpan));

                    // With no validator, every exception is retried. A validator returning false
                    // rethrows at once, keeping the original stack trace.
                    if (retryValidation == null || retryValidation(e))
                    {
                        Logger.Trace("{0}. Retry.", nameof(TryWhileTimeSpan));
                        // Only the last retryable exception is kept and thrown after the span
                        // ends. Attempts follow each other with no delay.
                        ex = e;
                    }
                    else
                    {
                        throw;
                    }
                }
            }

            if (ex != null)
            {
                // Throwing a stored exception replaces its stack trace with this line.
                throw ex;
            }
        }

        /// <summary>
        /// Evaluate result with exceptions
        /// </summary>
        public static T EvaluteResult<T>(this Task<T> t)
        {
            Exception ex = null;
            t.ContinueWith(task =>
            {
                if (task.Exception != null)
                {
                    ex = task.Exception;
                }
            }, TaskContinuationOptions.OnlyOnFaulted);
            // Wait throws an AggregateException for a faulted or cancelled task before ex is
            // checked, so the throw below is reached only if the continuation runs after the wait.
            t.Wait();

            if (ex != null)
            {
                throw ex;
            }

            // Result is read only after Wait has returned normally, so the task has completed
            // successfully here.
            return t.Result;
        }

        private static Logger Logger
        {
            get
            {
                // The logger is looked up on every access; NLog caches loggers by name, so each
                // call returns the same logger for this class.
                return LogManager.GetCurrentClassLogger();
            }
        }
    }
}
