/*
 * Holds optional criteria for selecting backup log records by backup id, severity, action types
 * and log key; ToString renders every criterion except the action types.
 */
namespace Net.Tortevik.DorneDex.Context.Context.Data
{
    using System.Collections.Generic;

    public class BackupLogRecordsFilter
    {
        public long? BackupId { get; set; }

        public byte? Severity { get; set; }

        public Dictionary<string, string[]> ActionTypes { get; set; }

        public string BackupLogKey { get; set; }

        public override string ToString()
        {
            return $"{nameof(BackupId)}: \"{BackupId}\"; {nameof(Severity)}: \"{Severity}\"; {nameof(BackupLogKey)}: \"{BackupLogKey}\"";
        }
    }
}
