/*
 * Two engine values, with Unknown at zero as the default.
 */
namespace Tortevik.NET.DorneDex.Job.MySql.impl
{
    internal enum MySqlEngine
    {
        Unknown = 0,
        MariaDB = 1
    }
}
