using System.Collections.Generic;
using Net.Tortevik.DorneDex.Context.Context.Data;

namespace Tortevik.Net.DorneDex.Service.Handling.Messages
{
    /// <summary>
    /// The messages database (Messages.db in the settings folder): the ids of the web service's
    /// messages the service has handled, with the time it did.
    /// </summary>
    public class MessagesDatabaseHandler : DatabaseHandler
    {
        public const string FileName = "Messages.db";

        public const int Version = 1;

        public MessagesDatabaseHandler() : base(allowedRecreate: true)
        {
        }

        protected override string DoGetCreateDatabaseCommandText() =>
            "create table [DisposedMessage] ([MessageId] integer not null primary key, [DisposeDate] datetime not null);" +
            "create index [IX_DisposedMessage_DisposeDate] on [DisposedMessage] ([DisposeDate]);";

        protected override string GetClearDatabaseCommandText() => "delete from [DisposedMessage];";

        protected override string DoGetDatabaseFileName() => FileName;

        protected override bool AllowedRecreating() => true;

        protected override IEnumerable<KeyValuePair<int, string>> DoGetVersionUpdateScripts()
        {
            yield break;
        }

        protected override int DoGetDatabaseVersion() => Version;
    }
}
