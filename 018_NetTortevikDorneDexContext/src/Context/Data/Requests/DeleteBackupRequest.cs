/*
 * Deletes rows from the Backup table, filtered by backup Id, by job id, or by both combined with
 * "and". A property left null drops its filter. When both are null, nothing restricts the delete
 * and the whole table is cleared.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;

namespace Net.Tortevik.DorneDex.Context.Context.Data.Requests
{
    public class DeleteBackupRequest : AbstractDeleteRequest
    {
        /// <summary>
        /// These constants serve as both the column names and the parameter names, which keeps
        /// predicates and parameters matched.
        /// </summary>
        protected const string LocalBackupIdFieldName = "Id";
        protected const string LocalJobIdFieldName = "JobId";

        public long? LocalBackupId { get; set; }
        public int? LocalJobId { get; set; }

        public override string ToString()
        {
            return $"{nameof(LocalBackupId)}: \"{LocalBackupId}\"; {nameof(LocalJobId)}: \"{LocalJobId}\"";
        }

        protected override string TableName => "Backup";

        protected override IEnumerable<string> GetWherePredicates()
        {
            if (LocalBackupId != null)
            {
                yield return "[" + LocalBackupIdFieldName + "] = @" + LocalBackupIdFieldName;
            }
            if (LocalJobId != null)
            {
                yield return "[" + LocalJobIdFieldName + "] = @" + LocalJobIdFieldName;
            }
        }

        /// <summary>
        /// Uses the same null checks as GetWherePredicates, so each parameter is added only when
        /// its predicate appears.
        /// </summary>
        protected override IEnumerable<SQLiteParameter> GetParameters()
        {
            if (LocalBackupId != null)
            {
                yield return new SQLiteParameter("@" + LocalBackupIdFieldName, DbType.Int64)
                {
                    Value = LocalBackupId.Value,
                };
            }
            if (LocalJobId != null)
            {
                yield return new SQLiteParameter("@" + LocalJobIdFieldName, DbType.Int32)
                {
                    Value = LocalJobId.Value,
                };
            }
        }
    }
}
