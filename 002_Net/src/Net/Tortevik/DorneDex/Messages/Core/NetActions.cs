/*
 * Runs a delegate with automatic retries. After each failure other than cancellation it takes a
 * blocking pause from Attempts and calls again, until the call succeeds or the schedule runs out.
 * The overloads differ only in the delegate shape and in the arguments forwarded to every attempt.
 * Once retries are exhausted, a NetException passes out unchanged and an
 * OperationCanceledException is never retried or wrapped. Any other final exception goes to excf,
 * and the NetException it returns is thrown instead.
 */
using System;
using System.Threading;

namespace Net.Tortevik.DorneDex.Messages.Core
{
    public static class NetActions
    {
        /// <summary>
        /// Pause in milliseconds before each retry, indexed by the count of failed calls so far.
        /// Its 32 entries cap retries, so a delegate runs at most 33 times. The pauses add up to
        /// 8×250 + 8×500 + 8×750 + 8×1000 = 20000 ms, about 20 seconds of sleeping before the last
        /// exception escapes.
        /// </summary>
        public static readonly int[] Attempts =
        {
            250, 250, 250, 250, 250, 250, 250, 250,
            500, 500, 500, 500, 500, 500, 500, 500,
            750, 750, 750, 750, 750, 750, 750, 750,
            1000, 1000, 1000, 1000, 1000, 1000, 1000, 1000
        };

        /// <summary>
        /// Calls func until it returns and gives back the value from the first successful call. The
        /// final failure is mapped through excf unless it is already a NetException or a
        /// cancellation.
        /// </summary>
        public static TResult InvokeFunction<TResult>(Func<TResult> func, Func<Exception, NetException> excf)
        {
            TResult ret;

            try
            {
                // Starts at -1 so the increment below makes the first call index 0, and index
                // always equals the number of failed calls before the current one.
                var index = -1;
                while (true)
                {
                    index++;

                    try
                    {
                        ret = func();
                        break;
                    }
                    catch (OperationCanceledException)
                    {
                        // Cancellation ends the loop at once with no sleep and no retry, and the
                        // outer handler lets it through unwrapped.
                        throw;
                    }
                    catch (Exception)
                    {
                        // Trace: the first failure has index 0 and sleeps 250 ms, and the failure
                        // at index 31 sleeps 1000 ms. The 33rd call has index 32, which is not
                        // below 32, so its exception is rethrown.
                        if (index < Attempts.Length)
                        {
                            // Thread.Sleep blocks the calling thread, which can be held for about
                            // 20 seconds across the whole schedule.
                            Thread.Sleep(Attempts[index]);
                        }
                        else
                        {
                            // A bare throw keeps the original stack trace for the outer handlers
                            // below.
                            throw;
                        }
                    }
                }
            }
            catch (NetException)
            {
                // A NetException escapes as is, so it is never wrapped twice, even one thrown by
                // func itself (such an exception was still retried by the inner catch).
                throw;
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // Any other final exception is converted by excf, so the caller chooses the
                // message and whether ex becomes the inner exception.
                throw excf(ex);
            }

            return ret;
        }

        /// <summary>
        /// Same retry schedule and exception mapping as the parameterless overload, with arg passed
        /// unchanged to every attempt.
        /// </summary>
        public static TResult InvokeFunction<TResult, T>(Func<T, TResult> func, T arg, Func<Exception, NetException> excf)
        {
            TResult ret;

            try
            {
                var index = -1;
                while (true)
                {
                    index++;

                    try
                    {
                        ret = func(arg);
                        break;
                    }
                    catch (OperationCanceledException)
                    {
                        throw;
                    }
                    catch (Exception)
                    {
                        if (index < Attempts.Length)
                        {
                            Thread.Sleep(Attempts[index]);
                        }
                        else
                        {
                            throw;
                        }
                    }
                }
            }
            catch (NetException)
            {
                throw;
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw excf(ex);
            }

            return ret;
        }

        /// <summary>
        /// Two-argument form in which the same arg1 and arg2 are passed to every attempt.
        /// </summary>
        public static TResult InvokeFunction<TResult, T1, T2>(Func<T1, T2, TResult> func, T1 arg1, T2 arg2, Func<Exception, NetException> excf)
        {
            TResult ret;

            try
            {
                var index = -1;
                while (true)
                {
                    index++;

                    try
                    {
                        ret = func(arg1, arg2);
                        break;
                    }
                    catch (OperationCanceledException)
                    {
                        throw;
                    }
                    catch (Exception)
                    {
                        if (index < Attempts.Length)
                        {
                            Thread.Sleep(Attempts[index]);
                        }
                        else
                        {
                            throw;
                        }
                    }
                }
            }
            catch (NetException)
            {
                throw;
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw excf(ex);
            }

            return ret;
        }

        /// <summary>
        /// Three-argument form with the same 33-call limit and the same exception mapping.
        /// </summary>
        public static TResult InvokeFunction<TResult, T1, T2, T3>(Func<T1, T2, T3, TResult> func, T1 arg1, T2 arg2, T3 arg3, Func<Exception, NetException> excf)
        {
            TResult ret;

            try
            {
                var index = -1;

                while (true)
                {
                    index++;

                    try
                    {
                        ret = func(arg1, arg2, arg3);
                        break;
                    }
                    catch (OperationCanceledException)
                    {
                        throw;
                    }
                    catch (Exception)
                    {
                        if (index < Attempts.Length)
                        {
                            Thread.Sleep(Attempts[index]);
                        }
                        else
                        {
                            throw;
                        }
                    }
                }
            }
            catch (NetException)
            {
                throw;
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw excf(ex);
            }

            return ret;
        }

        /// <summary>
        /// Action counterpart: there is no value to return, so success just ends the loop, and
        /// failures follow the same schedule and mapping.
        /// </summary>
        public static void InvokeAction(Action action, Func<Exception, NetException> excf)
        {
            try
            {
                var index = -1;

                while (true)
                {
                    index++;

                    try
                    {
                        // A failed action is rerun from the start, so any effect it had before
                        // throwing can happen again on the next attempt.
                        action();
                        break;
                    }
                    catch (OperationCanceledException)
                    {
                        throw;
                    }
                    catch (Exception)
                    {
                        if (index < Attempts.Length)
                        {
                            Thread.Sleep(Attempts[index]);
                        }
                        else
                        {
                            throw;
                        }
                    }
                }
            }
            catch (NetException)
            {
                throw;
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw excf(ex);
            }
        }

        /// <summary>
        /// One-argument action form, with arg passed to every attempt.
        /// </summary>
        public static void InvokeAction<T>(Action<T> action, T arg, Func<Exception, NetException> excf)
        {
            try
            {
                var index = -1;

                while (true)
                {
                    index++;

                    try
                    {
                        action(arg);
                        break;
                    }
                    catch (OperationCanceledException)
                    {
                        throw;
                    }
                    catch (Exception)
                    {
                        if (index < Attempts.Length)
                        {
                            Thread.Sleep(Attempts[index]);
                        }
                        else
                        {
                            throw;
                        }
                    }
                }
            }
            catch (NetException)
            {
                throw;
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw excf(ex);
            }
        }

        /// <summary>
        /// Two-argument action form with identical retry and mapping behavior.
        /// </summary>
        public static void InvokeAction<T1, T2>(Action<T1, T2> action, T1 arg1, T2 arg2, Func<Exception, NetException> excf)
        {
            try
            {
                var index = -1;

                while (true)
                {
                    index++;

                    try
                    {
                        action(arg1, arg2);
                        break;
                    }
                    catch (OperationCanceledException)
                    {
                        throw;
                    }
                    catch (Exception)
                    {
                        if (index < Attempts.Length)
                        {
                            Thread.Sleep(Attempts[index]);
                        }
                        else
                        {
                            throw;
                        }
                    }
                }
            }
            catch (NetException)
            {
                throw;
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw excf(ex);
            }
        }
    }
}
