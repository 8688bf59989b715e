using System.Collections.Generic;
using System.Linq;

namespace Tortevik.SqlServerMeta.ServerFeature.Postgresql.Versions
{
    /// <summary>
    /// pg_dump 9.2: no parallel dump and no database name switch yet (9.3).
    /// Built on the list of pg_dump 9.3.
    /// </summary>
    public class SupportedParametersFor92 : IPgDumpVersionFeatures
    {
        private static readonly string[] Removed = { "-j", "--jobs", "--no-synchronized-snapshots", "-d", "--dbname" };

        public IEnumerable<string> EnumerateParameters()
        {
            return new SupportedParametersFor93().EnumerateParameters().Where(p => !Removed.Contains(p));
        }
    }
}
