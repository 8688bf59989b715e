using System.Collections.Generic;
using System.Linq;

namespace Tortevik.SqlServerMeta.ServerFeature.Postgresql.Versions
{
    /// <summary>
    /// pg_dump 9.0: no directory format and none of the other 9.1 options yet.
    /// Built on the list of pg_dump 9.1.
    /// </summary>
    public class SupportedParametersFor90 : IPgDumpVersionFeatures
    {
        private static readonly string[] Removed = { "-Fd", "--no-security-labels", "--no-unlogged-table-data", "--quote-all-identifiers", "--serializable-deferrable" };

        public IEnumerable<string> EnumerateParameters()
        {
            return new SupportedParametersFor91().EnumerateParameters().Where(p => !Removed.Contains(p));
        }
    }
}
