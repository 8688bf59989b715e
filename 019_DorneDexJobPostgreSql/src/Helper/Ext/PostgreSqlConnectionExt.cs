/*
 * Builds the environment variables a PostgreSQL client process receives for a connection.
 * PGPASSWORD is added only when the password is meant to travel through the environment, and
 * PGSSLMODE only when the SSL mode has a string value.
 */
using System.Collections.Generic;
using DorneDex.Data.Common.Meta;
using DorneDex.Job.PostgreSql.Business.Def;
using DorneDex.Job.PostgreSql.Impl;

namespace DorneDex.Job.PostgreSql.Helper.Ext
{
    public static class PostgreSqlConnectionExt
    {
        public static Dictionary<string, string> GetEnvironmentVariables(this PostgreSqlConnectionInfo postgreConnection)
        {
            var postgreSqlEnvironmentVariables = new Dictionary<string, string>();

            if (postgreConnection.PasswordSetterType == Business.PasswordSetterType.Environment)
            {
                // A null password becomes an empty value, so the variable is still set.
                postgreSqlEnvironmentVariables.Add("PGPASSWORD", postgreConnection.Password ?? string.Empty);
            }

            string stringValue = StringValueAttribute.GetStringValue(postgreConnection.SslMode, null);

            // When the mode has no string value, PGSSLMODE is left out altogether.
            if (!string.IsNullOrEmpty(stringValue))
            {
                postgreSqlEnvironmentVariables.Add("PGSSLMODE", stringValue);
            }

            return postgreSqlEnvironmentVariables;
        }
    }
}
