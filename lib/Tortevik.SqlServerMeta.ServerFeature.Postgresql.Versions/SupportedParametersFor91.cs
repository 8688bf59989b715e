using System.Collections.Generic;
using System.Linq;

namespace Tortevik.SqlServerMeta.ServerFeature.Postgresql.Versions
{
    /// <summary>
    /// pg_dump 9.1: no sections and no table-data exclusion yet (9.2).
    /// Built on the list of pg_dump 9.2.
    /// </summary>
    public class SupportedParametersFor91 : IPgDumpVersionFeatures
    {
        private static readonly string[] Removed = { "--section", "--exclude-table-data" };

        public IEnumerable<string> EnumerateParameters()
        {
            return new SupportedParametersFor92().EnumerateParameters().Where(p => !Removed.Contains(p));
        }
    }
}
