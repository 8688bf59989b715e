using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Net.Tortevik.DorneDex.Defs.Model;
using Tortevik.Net.DorneDex.Service.Context;

namespace Tortevik.Net.DorneDex.Service.Handling.Messages
{
    /// <summary>
    /// The local database of the messages the service has handled (table DisposedMessage), and
    /// the attendant that confirms them to the web service and cleans the table.
    /// </summary>
    public class MessagesLocalStorage
    {
        public MessagesLocalStorage(ServiceContext serviceContext)
            : this(serviceContext?.AgentIdentificator, serviceContext)
        {
        }

        /// <summary>
        /// The storage whose attendant confirms the messages under the given agent's identity.
        /// </summary>
        public MessagesLocalStorage(global::Net.Tortevik.DorneDex.Defs.Model.AgentIdentificator agentIdentificator, ServiceContext serviceContext)
        {
            if (serviceContext == null) throw new ArgumentNullException(nameof(serviceContext));
            DbHandler = new MessagesDatabaseHandler();
            DatabaseAttendant = new MessagesDatabaseAttendant(agentIdentificator, DbHandler, serviceContext);
        }

        public MessagesDatabaseHandler DbHandler { get; }

        public MessagesDatabaseAttendant DatabaseAttendant { get; }

        /// <summary>
        /// Gives the stored messages new identities (the support command's reset); returns the
        /// database's report or null.
        /// </summary>
        public string ResetEntities()
        {
            return DbHandler.ResetEntities();
        }

        /// <summary>
        /// The ids as the list of an SQL "in (...)": numbers only, so no text of the caller's
        /// reaches the SQL.
        /// </summary>
        public static string GetIdParams(IEnumerable<long> ids)
        {
            return string.Join(",", (ids ?? Enumerable.Empty<long>()).Distinct().Select(x => x.ToString(CultureInfo.InvariantCulture)));
        }
    }
}
