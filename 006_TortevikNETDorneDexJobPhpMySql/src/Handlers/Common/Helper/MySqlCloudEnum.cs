/*
 * Names the target server kind; RestoreHelper prepends a SQL_LOG_BIN setting for General and
 * strips log-bin and GTID lines for Aurora.
 */
namespace Tortevik.NET.DorneDex.Job.PhpMySql.Handlers.Common.Helper
{
    public enum MySqlCloudEnum
    {
        General = 0,
        Aurora
    }
}
