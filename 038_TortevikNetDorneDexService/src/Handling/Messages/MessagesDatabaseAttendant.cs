/*
 * Keeps the local message database tidy as a background maintenance pass run through the
 * DatabaseAttendant base. Unless the listener is in intensive mode, each pass opens a connection
 * and, for a non-local service, fetches this agent's pending messages from the web receiver. It
 * confirms to the server the ids already recorded in DisposedMessage, purges disposed rows older
 * than a day, and vacuums the file. The pass then waits on Padlock before the next one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Data.SQLite;
using System.Linq;
using System.Threading;
using Tortevik.Net.DorneDex.Service.Client.Connection;
using Net.Tortevik.DorneDex.Client.Resources.Data;
using Net.Tortevik.DorneDex.Context.Context.Data;
using Net.Tortevik.DorneDex.Defs.Messages;
using Net.Tortevik.DorneDex.Defs.Model;
using Net.Tortevik.DorneDex.Log.Utils;
using Net.Tortevik.DorneDex.Web.Client.Connection;
using Tortevik.Net.DorneDex.Service.Context;

namespace Tortevik.Net.DorneDex.Service.Handling.Messages
{
    public class MessagesDatabaseAttendant: DatabaseAttendant<ServiceContext>
    {
        #region Fields

        /// <summary>
        /// Used after a pass that succeeds or is skipped because the service is local; failures and
        /// intensive mode use five minutes instead.
        /// </summary>
        private static readonly TimeSpan PauseTimeSpan = new TimeSpan(12, 0, 0); // between attendments
        private readonly ServiceContext _serviceContext;

        #endregion


        #region Constructor

        public MessagesDatabaseAttendant(AgentIdentificator agentIdentificator, DatabaseHandler dbHandler, ServiceContext serviceContext) : base(dbHandler)
        {
            _serviceContext = serviceContext;
            AgentIdentificator = agentIdentificator;
        }

        #endregion


        #region Properties

        public AgentIdentificator AgentIdentificator { get; internal set; }


        #endregion


        #region Methods

        protected override void DoMaintenance(BackgroundWorker worker, ServiceContext context)
        {
            TimeSpan currentPauseTimeSpan;
            // In intensive mode no cleanup is attempted at all; the next pass simply comes after
            // five minutes.
            if (context.MessagesHandler.MessageClient.ListenerClient.IsIntensiveMode) { currentPauseTimeSpan = new TimeSpan(0, 5, 0); }
            else
            {
                // The connection is disposed when the pass ends, whether the cleanup succeeds or
                // throws.
                using (var connection = DbHandler.CreateDbConnection())
                {
                    try
                    {
                        CleanupDatabase(connection, AgentIdentificator);
                        currentPauseTimeSpan = PauseTimeSpan;
                    }
                    catch (DorneDexException exception)
                    {
                        // Any failure retries after five minutes instead of twelve hours.
                        currentPauseTimeSpan = new TimeSpan(0, 5, 0);
                        exception.WriteErrorToEventLog(1, Strings.Ws_MessagesDbAttendantError);
                    }
                    catch (Exception exception)
                    {
                        currentPauseTimeSpan = new TimeSpan(0, 5, 0);
                        // Only exceptions outside DorneDexException are also reported to the server.
                        exception.WriteErrorToEventLog(1, Strings.Ws_MessagesDbAttendantError, new ExceptionInfo("LDB", 4001, DorneDexErrorProcessingMode.ReportToEventLog | DorneDexErrorProcessingMode.NotifyServerError));
                    }
                }
            }
            // Monitor.Wait releases Padlock and blocks for up to the chosen pause; a Pulse on the
            // same object ends it early. The wait is skipped when cancellation is pending, so the
            // worker can stop at once.
            if (!worker.CancellationPending)
                lock (Padlock)
                    Monitor.Wait(Padlock, currentPauseTimeSpan);
        }

        /// <summary>
        /// Matches the event id that DoMaintenance passes when it logs its own errors.
        /// </summary>
        protected override int GetErrorEventId()
        {
            return 1;
        }

        protected override string GetErrorTitle()
        {
            return Strings.Ws_MessagesDbAttendantError;
        }

        private void CleanupDatabase(DbConnection connection, AgentIdentificator agentIdentificator)
        {

            // The cutoff is 24 hours before now in local time, so a row disposed 25 hours ago is
            // purged and one disposed 23 hours ago is kept.
            var timePoint = DateTime.Now.AddDays(-1);
            // For a local service the whole cleanup is skipped, vacuum included.
            if (!_serviceContext.IsLocal)
            {
                var request = global::Net.Tortevik.DorneDex.Web.Client.Model.ServiceProvider.CreateReceiverClient();
                var requestTag = MessageClient.GenerateRequestTag();
                var agentKey = agentIdentificator.AgentKey;
                var head = request.Get(agentKey, requestTag);
                // With no pending messages, the confirm and purge steps are skipped but the vacuum
                // still runs.
                if (head.Messages.Length > 0)
                {
                    // A null MessageId is mapped to 0 before the ids are turned into the IN-list
                    // text.
                    var messageIdParams = MessagesLocalStorage.GetIdParams(head.Messages.Select(x => x.MessageId ?? 0));
                    var messageIds = new List<long>();
                    using (var transaction = DbHandler.UseTransaction(connection))
                    {
                        using (var command = connection.CreateCommand())
                        {
                            // Collects only the pending ids that this database has already
                            // recorded as disposed.
                            command.CommandText = $@"select [MessageId] from [DisposedMessage] where MessageId in ({messageIdParams})";
                            using (var reader = command.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    var messageId = reader.GetInt64(0);
                                    messageIds.Add(messageId);
                                }
                            }
                        }
                        transaction?.Commit();
                    }
                    // The confirmation goes to the server only after the read transaction has
                    // committed, and only if at least one id matched.
                    if(messageIds.Count > 0) request.Confirm(agentKey, messageIds.ToArray());
                    using (var transaction = DbHandler.UseTransaction(connection))
                    {
                        using (var command = connection.CreateCommand())
                        {
                            // Runs after the confirmation, so rows for messages confirmed in this
                            // pass can still be dropped once they are older than a day.
                            command.CommandText = $@"delete from [DisposedMessage] where [DisposeDate] < @TimePoint";
                            command.Parameters.Add(new SQLiteParameter("@TimePoint") { Value = timePoint });
                            command.ExecuteNonQuery();
                        }
                        transaction?.Commit();
                    }
                }
                // SQLite rejects VACUUM inside an open transaction; VACUUM rebuilds the file and
                // reclaims the space freed by the deletes.
                using (var transaction = TransactionHandler.BeginFakeTransaction(DbHandler, connection))
                {
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = "vacuum";
                        command.ExecuteNonQuery();
                    }
                    transaction?.Commit();
                }
            }
        }

        #endregion
    }
}
