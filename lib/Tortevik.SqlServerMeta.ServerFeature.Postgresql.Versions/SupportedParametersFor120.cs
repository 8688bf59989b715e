using System.Collections.Generic;
using System.Linq;

namespace Tortevik.SqlServerMeta.ServerFeature.Postgresql.Versions
{
    /// <summary>
    /// pg_dump 12 adds the insert options and the float digits option, and drops the OIDs option (tables have no OIDs any more).
    /// Built on the list of pg_dump 11.
    /// </summary>
    public class SupportedParametersFor120 : IPgDumpVersionFeatures
    {
        private static readonly string[] Added = { "--on-conflict-do-nothing", "--rows-per-insert", "--extra-float-digits" };

        private static readonly string[] Removed = { "-o", "--oids" };

        public IEnumerable<string> EnumerateParameters()
        {
            return new SupportedParametersFor110().EnumerateParameters().Where(p => !Removed.Contains(p)).Concat(Added);
        }
    }
}
