/*
 * Default port numbers for MySQL and SSH connections, as unsigned 16-bit constants.
 */
using System;

namespace Tortevik.SqlServerMeta.Defs
{
    public static class MySqlServerDefs
    {
        public const UInt16 DefaultMySqlPort = 3306;
        public const UInt16 DefaultSshPort = 22;
    }
}
