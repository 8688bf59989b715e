/*
 * Argument builder that passes its version to the base class and changes nothing else.
 */
using System;

namespace DorneDex.Job.PostgreSql.Helper.CliArgs
{
    public class PostgreSqlCommandLineArgument110 : PostgreSqlCommandLineArgumentBase
    {
        public PostgreSqlCommandLineArgument110(Version version) : base(version)
        {
        }
    }
}
