/*
 * Deletes rows from JobDestinationData, filtered by job id, by destination id, or by both. A null
 * property omits its filter. With both null, every row in the table is deleted. The predicates and
 * parameters come from matching null checks, so each placeholder gets a bound value.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;

namespace Net.Tortevik.DorneDex.Context.Context.Data.Requests
{
    public class DeleteJobDestinationDataRequest : AbstractDeleteRequest
    {
        /// <summary>
        /// These constants are internal, so other code in the assembly can use the same column
        /// names.
        /// </summary>
        internal const string LocalJobIdFieldName = "JobId";
        internal const string LocalDestinationIdFieldName = "DestinationId";

        public int? LocalJobId { get; set; }
        public int? LocalDestinationId { get; set; }

        public override string ToString()
        {
            return $"{nameof(LocalJobId)}: \"{LocalJobId}\"; {nameof(LocalDestinationId)}: \"{LocalDestinationId}\"";
        }

        protected override string TableName => "JobDestinationData";

        /// <summary>
        /// Yields parameters under the same conditions as GetWherePredicates; the two methods must
        /// change together.
        /// </summary>
        protected override IEnumerable<SQLiteParameter> GetParameters()
        {
            if (LocalJobId != null)
            {
                yield return new SQLiteParameter("@" + LocalJobIdFieldName, DbType.Int32)
                {
                    Value = LocalJobId.Value,
                };
            }
            if (LocalDestinationId != null)
            {
                yield return new SQLiteParameter("@" + LocalDestinationIdFieldName, DbType.Int32)
                {
                    Value = LocalDestinationId.Value,
                };
            }
        }

        protected override IEnumerable<string> GetWherePredicates()
        {
            if (LocalJobId != null)
            {
                yield return "[" + LocalJobIdFieldName + "] = @" + LocalJobIdFieldName;
            }
            if (LocalDestinationId != null)
            {
                yield return "[" + LocalDestinationIdFieldName + "] = @" + LocalDestinationIdFieldName;
            }
        }
    }
}
