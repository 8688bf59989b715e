/*
 * Wraps calls made against a destination in a retry loop and turns escaping failures into
 * DestinationException through a mapper the caller supplies. Each InvokeAction and InvokeFunction
 * overload captures its arguments in a parameterless delegate and hands it to AttemptAction or
 * AttemptFunction. OperationCanceledException passes through untouched, and everything else goes
 * through the exc callback. The attempt loops take their waits from EnumratePauses and log through
 * destination.Logger. They stop retrying as soon as the destination's JobContext reports a close
 * code. ToOauthDestinationException maps an InteractionException status code to a resource id.
 */
using Net.Tortevik.Client.Common.Business;

using Net.Tortevik.DorneDex.Destination.Core;
using Net.Tortevik.DorneDex.Log.Core;
using Net.Tortevik.DorneDex.Tools;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using static Net.Tortevik.DorneDex.Defs.Messages.MessageResource;
using static Net.Tortevik.DorneDex.Defs.Messages.ExceptionInfo;

namespace Net.Tortevik.DorneDex.Destination.Ext
{
  public static class DestinationExt
  {
    #region CONST

    /// <summary>
    /// These are the same values as the literal defaults of the logWarn and withAttempts parameters
    /// on the Invoke methods.
    /// </summary>
    public const bool DefaultLogWarn = true;
    public const bool DefaultWithAttempts = true;

    #endregion CONST

    #region Methods

    /// <summary>
    /// Only an InteractionException that has a status code gets specific info: the code, cast to
    /// byte, is added to 1400, so status 200 yields resource id 1600. Anything else, including an
    /// InteractionException without a status, gets the info from GetEmpty().
    /// </summary>
    public static DestinationException ToOauthDestinationException(this Exception exception, short destinationMetaId, int requestId)
    {
      if (exception is InteractionException interactionException)
      {
        if(interactionException.StatusCode != null)
        {
          int resourceId = 1400 + (byte)interactionException.StatusCode.Value;
          return new DestinationException(CreateDestinationExceptionInfo(destinationMetaId, requestId, resourceId), string.Empty, interactionException, true);
        }
 
        return new DestinationException(GetEmpty(), string.Empty, interactionException, true);
      }
      return new DestinationException(GetEmpty(), string.Empty, exception, true);
    }

    #region Action

    /// <summary>
    /// Each overload captures its arguments once in a closure, so every retry calls the delegate
    /// with the same values; the overloads differ only in arity.
    /// </summary>
    public static void InvokeAction(this IDestination destination, Action action, Func<Exception, DestinationException> exc, bool logWarn = true, bool withAttempts = true)
    {
      try
      {
        AttemptAction(destination, action, logWarn, withAttempts);
      }
      catch (OperationCanceledException)
      {
        // Cancellation passes through unchanged and is never handed to exc.
        throw;
      }
      catch (Exception exception)
      {
        // Any other failure, including a DestinationException rethrown by the attempt loop, is
        // passed to exc, and whatever exc returns is thrown.
        throw exc(exception);
      }
    }

    public static void InvokeAction<T>(this IDestination destination, Action<T> action, T p1, Func<Exception, DestinationException> exc, bool logWarn = true, bool withAttempts = true)
    {
      try
      {
        AttemptAction(destination, () => action(p1), logWarn, withAttempts);
      }
      catch (OperationCanceledException)
      {
        throw;
      }
      catch (Exception exception)
      {
        throw exc(exception);
      }
    }

    public static void InvokeAction<T1, T2>(this IDestination destination, Action<T1, T2> action, T1 p1, T2 p2, Func<Exception, DestinationException> exc, bool logWarn = true, bool withAttempts = true)
    {
      try
      {
        AttemptAction(destination, () => action(p1, p2), logWarn, withAttempts);
      }
      catch (OperationCanceledException)
      {
        throw;
      }
      catch (Exception exception)
      {
        throw exc(exception);
      }
    }

    public static void InvokeAction<T1, T2, T3>(this IDestination destination, Action<T1, T2, T3> action, T1 p1, T2 p2, T3 p3, Func<Exception, DestinationException> exc, bool logWarn = true, bool withAttempts = true)
    {
      try
      {
        AttemptAction(destination, () => action(p1, p2, p3), logWarn, withAttempts);
      }
      catch (OperationCanceledException)
      {
        throw;
      }
      catch (Exception exception)
      {
        throw exc(exception);
      }
    }

    public static void InvokeAction<T1, T2, T3, T4>(this IDestination destination, Action<T1, T2, T3, T4> action, T1 p1, T2 p2, T3 p3, T4 p4, Func<Exception, DestinationException> exc, bool logWarn = true, bool withAttempts = true)
    {
      try
      {
        AttemptAction(destination, () => action(p1, p2, p3, p4), logWarn, withAttempts);
      }
      catch (OperationCanceledException)
      {
        throw;
      }
      catch (Exception exception)
      {
        throw exc(exception);
      }
    }

    #region ActionPrivate

    /// <summary>
    /// The first entry is never slept, because a pause is only taken after an attempt has failed. A
    /// full run therefore makes five attempts and waits 250 + 500 + 1000 + 1000 = 2750 ms in total.
    /// </summary>
    public static IEnumerable<int> EnumratePauses()
    {
      yield return 250;
      yield return 250;
      yield return 500;
      yield return 1000;
      yield return 1000;
    }

    /// <summary>
    /// Runs action once per entry of pauses and stops at the first success. A failure that is not
    /// retryable, or that happens on the last entry, is rethrown at once, so the caller sees the
    /// original exception.
    /// </summary>
    private static void AttemptAction(IDestination destination, Action action, bool logWarn = true, bool withAttempts = true)
    {
      Exception lastException = null;
      int attempt = 0;
      // With withAttempts false, the single zero entry gives exactly one attempt, and any failure
      // is rethrown because attempt < pauses.Length is then false.
      int[] pauses = withAttempts ? EnumratePauses().ToArray() : new int[] { 0 };
      foreach (int pause in pauses)
      {
        attempt++;
        try
        {
          // lastException is null on the first pass, so the log line and the sleep apply only to
          // retries.
          if (lastException != null)
          {
            if (logWarn)
            {
              destination.Logger.LogInfo("Dst_NewAttempt");
            }
            if (pause > 0)
            {
              Thread.Sleep(pause);
            }
          }

          action();

          // Clearing lastException before the break keeps the post-loop check from rethrowing a
          // failure that a later attempt recovered from.
          lastException = null;
          break;
        }
        catch (OperationCanceledException)
        {
          throw;
        }
        catch (DestinationException ex)
        {
          // A DestinationException that wraps an argument error is never retried.
          if (ex.InnerException is ArgumentNullException || ex.InnerException is ArgumentException)
          {
            throw;
          }
          // A retry needs both an attempt left and CanRetry set; for example, a non-retryable
          // failure on attempt 1 is rethrown without any pause.
          if (attempt < pauses.Length && ex.CanRetry)
          {
            destination.Logger.LogWarning("Dst_AttemptFailed1", "Error", ((Exception)ex).GetFullMessage());
            var processCloseCode = destination.JobContext?.ProcessCloseCode;
            // Once the job has a close code, retrying stops and the current failure is rethrown.
            if (processCloseCode != null)
            {
              throw;
            }
          }
          else
          {
            throw;
          }
          lastException = ex;
        }
        catch (Exception ex)
        {
          // Unlike AttemptFunction, a plain exception is retried only when its message is
          // non-empty and does not start with "PSB:". An exception with an empty message therefore
          // fails on the first attempt.
          if (!string.IsNullOrEmpty(ex.Message) && !ex.Message.StartsWith("PSB:") && attempt < pauses.Length)
          {
            destination.Logger.LogWarning("Dst_AttemptFailed1", "Error", ex.GetFullMessage());
            var processCloseCode = destination.JobContext?.ProcessCloseCode;
            if (processCloseCode != null)
            {
              throw;
            }
          }
          else
          {
            throw;
          }
          lastException = ex;
        }
      }
      if (lastException != null)
      {
        throw lastException;
      }
    }

    #endregion ActionPrivate

    #endregion Action

    #region Function

    /// <summary>
    /// Uses the same wrapping as InvokeAction but returns the value from the first successful call.
    /// </summary>
    public static TResult InvokeFunction<TResult>(this IDestination destination, Func<TResult> func, Func<Exception, DestinationException> exc, bool logWarn = true, bool withAttemts = true)
    {
      try
      {
        return AttemptFunction(destination, func, logWarn, withAttemts);
      }
      catch (OperationCanceledException)
      {
        throw;
      }
      catch (Exception exception)
      {
        throw exc(exception);
      }
    }

    public static TResult InvokeFunction<T, TResult>(this IDestination destination, Func<T, TResult> func, T p1, Func<Exception, DestinationException> exc, bool logWarn = true, bool withAttempts = true)
    {
      try
      {
        return AttemptFunction(destination, () => func(p1), logWarn, withAttempts);
      }
      catch (OperationCanceledException)
      {
        throw;
      }
      catch (Exception exception)
      {
        throw exc(exception);
      }
    }

    public static TResult InvokeFunction<T1, T2, TResult>(this IDestination destination, Func<T1, T2, TResult> func, T1 p1, T2 p2, Func<Exception, DestinationException> exc, bool logWarn = true, bool withAttempts = true)
    {
      try
      {
        return AttemptFunction(destination, () => func(p1, p2), logWarn, withAttempts);
      }
      catch (OperationCanceledException)
      {
        throw;
      }
      catch (Exception exception)
      {
        throw exc(exception);
      }
    }

    public static TResult InvokeFunction<T1, T2, T3, TResult>(this IDestination destination, Func<T1, T2, T3, TResult> func, T1 p1, T2 p2, T3 p3, Func<Exception, DestinationException> exc, bool logWarn = true, bool withAttempts = true)
    {
      try
      {
        return AttemptFunction(destination, () => func(p1, p2, p3), logWarn, withAttempts);
      }
      catch (OperationCanceledException)
      {
        throw;
      }
      catch (Exception exception)
      {
        throw exc(exception);
      }
    }

    public static TResult InvokeFunction<T1, T2, T3, T4, TResult>(this IDestination destination, Func<T1, T2, T3, T4, TResult> func, T1 p1, T2 p2, T3 p3, T4 p4, Func<Exception, DestinationException> exc, bool logWarn = true, bool withAttempts = true)
    {
      try
      {
        return AttemptFunction(destination, () => func(p1, p2, p3, p4), logWarn, withAttempts);
      }
      catch (OperationCanceledException)
      {
        throw;
      }
      catch (Exception exception)
      {
        throw exc(exception);
      }
    }

    public static TResult InvokeFunction<T1, T2, T3, T4, T5, TResult>(this IDestination destination, Func<T1, T2, T3, T4, T5, TResult> func, T1 p1, T2 p2, T3 p3, T4 p4, T5 p5, Func<Exception, DestinationException> exc, bool logWarn = true, bool withAttempts = true)
    {
      try
      {
        return AttemptFunction(destination, () => func(p1, p2, p3, p4, p5), logWarn, withAttempts);
      }
      catch (OperationCanceledException)
      {
        throw;
      }
      catch (Exception exception)
      {
        throw exc(exception);
      }
    }

    #endregion Function

    /// <summary>
    /// Runs the same loop as AttemptAction, with three differences. ArgumentNullException,
    /// ArgumentException and UnauthorizedAccessException thrown directly are rethrown without
    /// retry. A ThrottlingException adds its own wait. Plain exceptions are retried whatever their
    /// message.
    /// </summary>
    private static TResult AttemptFunction<TResult>(IDestination destination, Func<TResult> func, bool logWarn = true, bool withAttempts = true)
    {
      TResult result = default;
      Exception lastException = null;
      int attempt = 0;
      int[] pauses = withAttempts ? EnumratePauses().ToArray() : new int[] { 0 };
      foreach (int pause in pauses)
      {
        attempt++;
        try
        {
          if (lastException != null)
          {
            if (logWarn)
            {
              destination.Logger.LogInfo("Dst_NewAttempt");
            }
            if (pause > 0)
            {
              Thread.Sleep(pause);
            }
          }

          result = func();

          lastException = null;
          break;
        }
        catch (OperationCanceledException)
        {
          throw;
        }
        catch (ArgumentNullException)
        {
          throw;
        }
        catch (ArgumentException)
        {
          throw;
        }
        catch (UnauthorizedAccessException)
        {
          throw;
        }
        catch (DestinationException ex)
        {
          if (ex.InnerException is ArgumentNullException || ex.InnerException is ArgumentException)
          {
            throw;
          }
          if (attempt < pauses.Length && ex.CanRetry)
          {
            destination.Logger.LogWarning("Dst_AttemptFailed1", "Error", ((Exception)ex).GetFullMessage());
            // This wait comes on top of the scheduled pause before the next attempt: a Timeout of
            // 2000 on attempt 2 makes the gap before attempt 3 equal 2000 + 500 ms. The wait
            // happens before the close-code check, so a closing job still waits once.
            if(ex is ThrottlingException throttlingException)
            {
              Thread.Sleep(throttlingException.Timeout);
            }
            var processCloseCode = destination.JobContext?.ProcessCloseCode;
            if (processCloseCode != null)
            {
              throw;
            }
          }
          else
          {
            throw;
          }
          lastException = ex;
        }
        catch (Exception ex)
        {
          // Any other exception is retried while attempts remain, provided the job has no close
          // code.
          if (attempt < pauses.Length)
          {
            destination.Logger.LogWarning("Dst_AttemptFailed1", "Error", ex.GetFullMessage());
            var processCloseCode = destination.JobContext?.ProcessCloseCode;
            if (processCloseCode != null)
            {
              throw;
            }
          }
          else
          {
            throw;
          }
          lastException = ex;
        }
      }
      if (lastException != null)
      {
        throw lastException;
      }
      // result holds the value from the attempt that succeeded, because a failure on the last
      // attempt always throws inside the loop.
      return result;
    }

    #endregion Methods
  }
}
