using System.Collections.Generic;
using System.Linq;

namespace Tortevik.SqlServerMeta.ServerFeature.Postgresql.Versions
{
    /// <summary>
    /// pg_dump 8.1: no schema or table exclusion yet (8.2).
    /// Built on the list of pg_dump 8.2.
    /// </summary>
    public class SupportedParametersFor81 : IPgDumpVersionFeatures
    {
        private static readonly string[] Removed = { "-N", "--exclude-schema", "-T", "--exclude-table" };

        public IEnumerable<string> EnumerateParameters()
        {
            return new SupportedParametersFor82().EnumerateParameters().Where(p => !Removed.Contains(p));
        }
    }
}
