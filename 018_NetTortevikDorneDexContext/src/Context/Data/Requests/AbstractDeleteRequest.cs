/*
 * Base for deletes from a single table. Subclasses supply the table name, the predicate strings
 * and the matching SQLite parameters. Run builds "delete from [Table] where p1 and p2", binds the
 * parameters and returns the count of affected rows. Every @name used in a predicate needs a
 * parameter of the same name in GetParameters.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using System.Linq;

namespace Net.Tortevik.DorneDex.Context.Context.Data.Requests
{
    public abstract class AbstractDeleteRequest
    {
        protected abstract string TableName { get; }

        protected abstract IEnumerable<string> GetWherePredicates();
        protected abstract IEnumerable<SQLiteParameter> GetParameters();

        public int Run(DbConnection dbConnection)
        {
            using (var dbCommand = dbConnection.CreateCommand())
            {
                dbCommand.CommandText = "delete from [" + TableName + "] " + GetWhereStatement();
                foreach (var parameter in GetParameters())
                {
                    dbCommand.Parameters.Add(parameter);
                }
                return dbCommand.ExecuteNonQuery();
            }
        }

        protected string GetWhereStatement()
        {
            // With no predicates the join gives an empty string, so no where clause is added and
            // Run deletes every row in the table.
            var predicates = string.Join(" and ", GetWherePredicates());
            if (!string.IsNullOrEmpty(predicates))
            {
                predicates = "where " + predicates;
            }
            return predicates;
        }
    }
}
