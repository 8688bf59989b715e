/*
 * Extension methods that write an exception to the system event log as an error or a warning. The
 * shorter overloads create a SystemEventLog and pass the call on to the overloads that take one.
 * Those build the message from the optional text and the exception's full message, then attach
 * parameters: the code for DorneDexException overloads, or the serialized exception plus an
 * optional code for Exception overloads. The Exception error overload also rebuilds a stack trace
 * from aggregate inner exceptions, while warnings send no stack trace.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Net.Tortevik.DorneDex.Defs.Messages;
using Net.Tortevik.DorneDex.Log.Core;
using Net.Tortevik.DorneDex.Tools;

namespace Net.Tortevik.DorneDex.Log.Utils
{
    public static class ExceptionExt
    {
        /// <summary>
        /// Separator placed between the messages of nested exceptions.
        /// </summary>
        public const string TextDelimiter = " > ";
        /// <summary>
        /// Parameter names under which GetParameters attaches the exception code and the serialized
        /// exception.
        /// </summary>
        public const string ErrorCodeKey = "Code";
        public const string ErrorFullInfoKey = "FullInfo";

        /// <summary>
        /// Marked obsolete with error set to true, so callers get a compile error. It walks the
        /// InnerException chain, joins non-empty messages with " &gt; ", and stops once deep levels
        /// are read. For example, deep 2 on A with inner B with inner C gives "A &gt; B". An
        /// AggregateException then adds, on a new line after the delimiter, the recursive message
        /// of each inner exception that is not itself aggregate.
        /// </summary>
        [Obsolete("Use Tools", true)]
        public static string GetFullMessageOld(this Exception exception, byte? deep = null, string textDelimiter = TextDelimiter)
        {
            // Jei nieko nėra įdėta tai grąžina tik paties pirmojo klaidos pranešimą
            if (exception.InnerException == null)
                return exception.Message;

            var strB = new System.Text.StringBuilder();
            var ex = exception;
            byte deepCounter = 0;
            while (ex != null)
            {
                if (!string.IsNullOrEmpty(ex.Message))
                {
                    // Pirmapradis tekstas...
                    if (strB.Length > 0)
                        strB.Append(TextDelimiter);
                    strB.Append(ex.Message);
                }

                ex = ex.InnerException;
                deepCounter++;

                // A deep of 0 or 1 both stop after the first message, because the counter is
                // checked only after it is incremented; null means no limit.
                if (deep != null && deepCounter >= deep)
                    break;
            }

            if (exception is AggregateException exceptions)
            {
                foreach (var ae in exceptions.InnerExceptions)
                {
                    if (!(ae is AggregateException))
                    {
                        var inner = GetFullMessageOld(ae, deep, textDelimiter);
                        if (!string.IsNullOrEmpty(inner))
                            strB.Append(Environment.NewLine).Append(textDelimiter).Append(inner);
                    }
                }
            }
            return strB.ToString();
        }

        /// <summary>
        /// Creates a new SystemEventLog for each call and delegates to the overload that takes one.
        /// </summary>
        public static void WriteErrorToEventLog(this DorneDexException exception, int eventId, string text)
        {
            var eventLoj = new SystemEventLog();
            exception.WriteErrorToEventLog(eventLoj, eventId, text);
        }

        public static void WriteErrorToEventLog(this Exception exception, int eventId, string text, ExceptionInfo exceptionInfo)
        {
            var eventLoj = new SystemEventLog();
            exception.WriteErrorToEventLog(eventLoj, eventId, text, exceptionInfo);
        }

        public static void WriteWarningToEventLog(this DorneDexException exception, int eventId, string text)
        {
            // The cast sends the call to the Exception overload with exception.Info, so unlike the
            // matching error method this warning also carries the serialized exception.
            var eventLoj = new SystemEventLog();
            ((Exception)exception).WriteWarningToEventLog(eventLoj, eventId, text, exception.Info);
        }

        public static void WriteWarningToEventLog(this Exception exception, int eventId, string text, ExceptionInfo exceptionInfo)
        {
            var eventLoj = new SystemEventLog();
            exception.WriteWarningToEventLog(eventLoj, eventId, text, exceptionInfo);
        }

        public static void WriteErrorToEventLog(this DorneDexException exception, SystemEventLog eventLog, int eventId, string text)
        {
            // Null or empty text gives the full message alone; otherwise the text comes first, on
            // its own line.
            var message = string.IsNullOrEmpty(text)
                ? exception.GetFullMessage(128, TextDelimiter)
                : text + Environment.NewLine + exception.GetFullMessage(128, TextDelimiter);

            eventLog.WriteError(eventId, message, exception.StackTrace, GetParameters(exception));
        }

        public static void WriteErrorToEventLog(this Exception exception, SystemEventLog eventLog, int eventId, string text, ExceptionInfo exceptionInfo)
        {
            var message = string.IsNullOrEmpty(text)
                ? exception.GetFullMessage(128, TextDelimiter)
                : text + Environment.NewLine + exception.GetFullMessage(128, TextDelimiter);

            // An AggregateException with no stack trace of its own gets its inner traces instead,
            // skipping empty ones and separating them with a line of dashes. For example, inner
            // traces A and B give A, newline, --------, newline, B.
            var stackTrace = string.IsNullOrEmpty(exception.StackTrace) && exception is AggregateException exceptions
                    ? string.Join(Environment.NewLine + "--------" + Environment.NewLine, exceptions.InnerExceptions.Where(x => !string.IsNullOrEmpty(x.StackTrace)).Select(x => x.StackTrace))
                    : exception.StackTrace;

            eventLog.WriteError(eventId, message, stackTrace, GetParameters(exception, exceptionInfo));
        }

        public static void WriteWarningToEventLog(this DorneDexException exception, SystemEventLog eventLog, int eventId, string text)
        {
            var message = string.IsNullOrEmpty(text)
            ? exception.GetFullMessage(128, TextDelimiter)
            : text + Environment.NewLine + exception.GetFullMessage(128, TextDelimiter);

            eventLog.WriteWarning(eventId, message, GetParameters(exception));
        }

        public static void WriteWarningToEventLog(this Exception exception, SystemEventLog eventLog, int eventId, string text, ExceptionInfo exceptionInfo)
        {
            var message = string.IsNullOrEmpty(text)
            ? exception.GetFullMessage(128, TextDelimiter)
            : text + Environment.NewLine + exception.GetFullMessage(128, TextDelimiter);

            eventLog.WriteWarning(eventId, message, GetParameters(exception, exceptionInfo));
        }

        /// <summary>
        /// Returns only the Code parameter, or null when Info is null.
        /// </summary>
        private static IEnumerable<LogParameter> GetParameters(DorneDexException exception)
        {
            if (exception.Info != null)
                return new[]
                {
                    new LogParameter(ErrorCodeKey, exception.Info.ToString())
                };
            else
                return null;
        }

        /// <summary>
        /// The serialized exception is always attached under FullInfo; the Code parameter is added
        /// before it only when exceptionInfo is not null.
        /// </summary>
        private static IEnumerable<LogParameter> GetParameters(Exception exception, ExceptionInfo exceptionInfo)
        {
            var exceptionBody = Logger.Serialize(exception, 8192);
            var exceptionParam = new LogParameter(ErrorFullInfoKey, exceptionBody);
            return exceptionInfo == null
                ? new[] { exceptionParam }
                : new[]
                {
                    new LogParameter(ErrorCodeKey, exceptionInfo.ToString()),
                    exceptionParam
                };
        }
    }
}
