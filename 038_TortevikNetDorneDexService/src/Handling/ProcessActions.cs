using System;
using System.Linq;
using Net.Tortevik.DorneDex.Defs.Messages;
using Net.Tortevik.DorneDex.Log.Core;
using Net.Tortevik.DorneDex.Log.Utils;
using Net.Tortevik.DorneDex.Messages.Data.Common;
using Net.Tortevik.DorneDex.Client.Resources.Data;
using Net.Tortevik.DorneDex.Messages.Core;
using Net.Tortevik.DorneDex.Tools;
using Tortevik.Net.DorneDex.Service.Context;


namespace Tortevik.Net.DorneDex.Service.Handling
{
    /// <summary>
    /// Класс предназначен для обработки событий, связанных прерванием процесса.
    /// </summary>
    internal static class ProcessActions
    {
        /// <summary>
        /// Метод вызывает прерывание процесса.
        /// </summary>
        /// <param name="message"> &mdash; (<see cref="IMessage"/>)<br/>
        /// Сообщение, которое должно быть переадресовано процессу.
        /// </param>
        /// <param name="context"> &mdash; (<see cref="ServiceContext"/>)<br/>
        /// Контекст выполнения службы.
        /// </param>
        /// <returns> (<see cref="object"/>)<br/>
        /// Ре-зурьтат выполнения команды.
        /// </returns>
        internal static object CancelProcess(IMessage message, ServiceContext context)
        {
            // The payload is parsed before the try block, so a malformed message.Data propagates
            // to the caller.
            var data = CancelProcessDataInfo.CreateInstance(message.Data);
            var actionResult = new DataActionResult();

            // ToArray materializes the matching processes, so the loop below closes channels over
            // a fixed snapshot rather than the live collection.
            try
            {
                 // получаем список активных процессов
                 var procesess = ServiceProcess.Processes.Where(x =>
                                x.Value.Channel.MessageId.HasValue &&
                                x.Value.Channel.MessageId.Value == data.MessageId)
                    .ToArray();
                 
                // закрываем его
                foreach (var process in procesess)
                {
                    // для отмены процесса достаточно закрыть канал.
                    try
                    {
                        // An ObjectDisposedException means the channel is already gone, which
                        // counts as cancelled. Other errors are logged per process, and the loop
                        // goes on to the remaining ones.
                        process.Value.Channel.Close(ProcessCloseCode.ProcessCancel);
                    }
                    catch (ObjectDisposedException)
                    {
                    }
                    catch (Exception ex)
                    {
                        ex.WriteErrorToEventLog(1, Strings.Ws_CancellationProcessFailedError, new ExceptionInfo("CLI", 3001, 4));
                    }
                }

                // Success is reported even when no process matched the message id or some channels
                // failed to close.
                actionResult.IsSuccess = true;
                actionResult.Error = null;
                actionResult.Message = null;
            }
            catch (Exception ex)
            {
                // Unlike the other handlers, this failure is returned but not written to the event
                // log.
                actionResult.IsSuccess = false;
                actionResult.Error = ex;
                actionResult.Message = ex.GetFullMessage(128, " > ");
            }

            return actionResult;
        }

    }
}
