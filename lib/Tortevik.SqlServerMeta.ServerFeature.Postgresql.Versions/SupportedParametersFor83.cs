using System.Collections.Generic;
using System.Linq;

namespace Tortevik.SqlServerMeta.ServerFeature.Postgresql.Versions
{
    /// <summary>
    /// pg_dump 8.3: none of the 8.4 options yet; -d and -D are still the short forms of --inserts and --column-inserts.
    /// Built on the list of pg_dump 8.4.
    /// </summary>
    public class SupportedParametersFor83 : IPgDumpVersionFeatures
    {
        private static readonly string[] Added = { "-d", "-D" };

        private static readonly string[] Removed = { "--lock-wait-timeout", "--no-tablespaces", "--role", "-w", "--no-password" };

        public IEnumerable<string> EnumerateParameters()
        {
            return new SupportedParametersFor84().EnumerateParameters().Where(p => !Removed.Contains(p)).Concat(Added);
        }
    }
}
