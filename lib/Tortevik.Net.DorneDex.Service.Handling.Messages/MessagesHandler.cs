using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using NLog;
using Net.Tortevik.DorneDex.Messages.Client.Core;
using Net.Tortevik.DorneDex.Messages.Core;
using Net.Tortevik.DorneDex.Messages.Data.Common;
using Net.Tortevik.DorneDex.Messages.Data.Defs;
using Net.Tortevik.DorneDex.Messages.Data.Serialization;
using Net.Tortevik.DorneDex.Tools.Wcf;
using Tortevik.Net.DorneDex.Service.Client.Connection;
using Tortevik.Net.DorneDex.Service.Context;
using ServiceProvider = Net.Tortevik.DorneDex.Web.Client.Model.ServiceProvider;

namespace Tortevik.Net.DorneDex.Service.Handling.Messages
{
    /// <summary>
    /// The service's side of the web service's messages: the client that asks for them (and its
    /// listener) and the local store of the messages already handled, with its attendant. When the
    /// listener's check says messages wait, they are fetched, each one not handled yet goes to the
    /// action of its type, is kept as handled, answered when the web service expects an answer
    /// (the action's result), and confirmed.
    /// </summary>
    public class MessagesHandler
    {
        /// <summary>The actions by the message types they handle.</summary>
        private static readonly Dictionary<short, Func<IMessage, ServiceContext, object>> Actions = new Dictionary<short, Func<IMessage, ServiceContext, object>>
        {
            { MessageTypes.SaveJob, JobActions.SaveJob },
            { MessageTypes.DeleteJob, JobActions.DeleteJob },
            { MessageTypes.RunJob, JobActions.RunJob },
            { MessageTypes.CancelJob, JobActions.CancelJob },
            { MessageTypes.SaveDestination, DestinationActions.SaveDestination },
            { MessageTypes.DeleteDestination, DestinationActions.DeleteDestination },
        };

        private readonly object _handleRoot = new object();

        public MessagesHandler(ServiceContext serviceContext, int requestInterval)
        {
            ServiceContext = serviceContext ?? throw new ArgumentNullException(nameof(serviceContext));
            MessageClient = new MessageClient(serviceContext, serviceContext.AgentIdentificator, requestInterval);
            MessagesStorage = new MessagesLocalStorage(serviceContext);
            // Both the client and the storage attendant follow the new identifier, so fetching and
            // storage keep using the same agent.
            serviceContext.UpdatedAgentIdentificator += (sender, args) =>
            {
                MessageClient.AgentIdentificator = args.AgentIdentificator;
                MessagesStorage.DatabaseAttendant.AgentIdentificator = args.AgentIdentificator;
            };
            // The listener raises this, possibly on its own thread; the lock in HandleMessages
            // serializes overlapping runs.
            MessageClient.ListenerClient.HasMessages += (sender, args) => HandleMessages();
        }

        public ServiceContext ServiceContext { get; }

        public MessageClient MessageClient { get; }

        public MessagesLocalStorage MessagesStorage { get; }

        /// <summary>
        /// The mode of the message listener.
        /// </summary>
        public global::Net.Tortevik.DorneDex.Context.Context.Process.ListenerMode MessageListenerMode =>
            (global::Net.Tortevik.DorneDex.Context.Context.Process.ListenerMode)MessageClient.ListenerClient.Mode;

        /// <summary>
        /// Fetches the agent's messages and handles those not handled yet, one at a time.
        /// </summary>
        public void HandleMessages()
        {
            var agentKey = MessageClient.AgentIdentificator?.AgentKey;
            // Without an agent key nothing is fetched or confirmed.
            if (string.IsNullOrEmpty(agentKey))
                return;

            // The lock keeps two runs from handling the same message between the IsDisposed check
            // and Dispose.
            lock (_handleRoot)
            {
                var package = WcfExtensions.UsingF(ServiceProvider.CreateReceiverClient,
                    client => client.GetMulti(new MultiMessageRequestPackage { AgentKey = agentKey, IsToServer = false }, MessageClient.GenerateRequestTag()));
                // Messages without an id are dropped, since they can be neither marked handled nor
                // confirmed. A null package gives an empty list.
                var messages = package?.Messages?.Where(x => x.MessageId != null).ToArray() ?? new DataMessage[0];
                // A message handled earlier but never confirmed is skipped here, yet it is still
                // confirmed below.
                foreach (var message in messages.Where(x => !IsDisposed(x.MessageId.Value)))
                {
                    var result = Handle(message);
                    // The message is marked handled before the answer is sent. If sending throws,
                    // the action does not run again on the next fetch, and the confirm below is
                    // not reached.
                    Dispose(message.MessageId.Value);
                    if (message.IsResponseExpected)
                    {
                        // The answer reuses the message's id and type, with the direction flipped
                        // to the server.
                        var answer = new DataMessage
                        {
                            MessageId = message.MessageId,
                            MessageType = message.MessageType,
                            AgentKey = agentKey,
                            IsToServer = true,
                            Data = DataSerialization.Serialize(result),
                            CreatedDateUtc = DateTime.UtcNow,
                        };
                        WcfExtensions.UsingF(ServiceProvider.CreateSender, client => client.SendMessage(agentKey, answer));
                    }
                }

                // Every fetched message with an id is confirmed, skipped ones included; nothing is
                // sent when none was fetched.
                if (messages.Length > 0)
                    WcfExtensions.UsingA(ServiceProvider.CreateReceiverClient, client => client.Confirm(agentKey, messages.Select(x => x.MessageId.Value).ToArray()));
            }
        }

        /// <summary>The action's result; a message no action takes, or one its action fails on, gives a failed result.</summary>
        private object Handle(DataMessage message)
        {
            Log.Debug("{0}. MessageId: \"{1}\"; MessageType: \"{2}\".", nameof(Handle), message.MessageId, message.MessageType);
            try
            {
                // Handle catches every exception, so one failing action never stops the rest of
                // the batch.
                if (Actions.TryGetValue(message.MessageType, out var action))
                    return action(message, ServiceContext);
                Log.Warn("{0}. No action handles the message type \"{1}\".", nameof(Handle), message.MessageType);
                return new DataActionResult { MessageType = message.MessageType, IsSuccess = false, Message = $"The message type {message.MessageType} is not handled." };
            }
            catch (Exception ex)
            {
                Log.Error(ex, "{0}. MessageId: \"{1}\".", nameof(Handle), message.MessageId);
                return new DataActionResult { MessageType = message.MessageType, IsSuccess = false, Message = ex.Message, Error = ex };
            }
        }

        private bool IsDisposed(long messageId)
        {
            using (var connection = MessagesStorage.DbHandler.CreateDbConnection())
            using (var command = connection.CreateCommand())
            {
                command.CommandText = "select count(*) from [DisposedMessage] where [MessageId] = @MessageId";
                command.Parameters.Add(new SQLiteParameter("@MessageId", DbType.Int64) { Value = messageId });
                return Convert.ToInt64(command.ExecuteScalar()) > 0;
            }
        }

        private void Dispose(long messageId)
        {
            using (var connection = MessagesStorage.DbHandler.CreateDbConnection())
            using (var command = connection.CreateCommand())
            {
                // "insert or replace" keeps a repeated id as a single row holding the latest date.
                command.CommandText = "insert or replace into [DisposedMessage] ([MessageId], [DisposeDate]) values (@MessageId, @DisposeDate)";
                command.Parameters.Add(new SQLiteParameter("@MessageId", DbType.Int64) { Value = messageId });
                // The dispose date is local time, not UTC.
                command.Parameters.Add(new SQLiteParameter("@DisposeDate", DbType.DateTime) { Value = DateTime.Now });
                command.ExecuteNonQuery();
            }
        }

        private static Logger Log => LogManager.GetCurrentClassLogger();
    }
}
