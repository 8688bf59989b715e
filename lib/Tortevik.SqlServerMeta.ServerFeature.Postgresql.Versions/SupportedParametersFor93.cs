using System.Collections.Generic;
using System.Linq;

namespace Tortevik.SqlServerMeta.ServerFeature.Postgresql.Versions
{
    /// <summary>
    /// pg_dump 9.3: no --if-exists yet (9.4).
    /// Built on the list of pg_dump 9.4.
    /// </summary>
    public class SupportedParametersFor93 : IPgDumpVersionFeatures
    {
        private static readonly string[] Removed = { "--if-exists" };

        public IEnumerable<string> EnumerateParameters()
        {
            return new SupportedParametersFor94().EnumerateParameters().Where(p => !Removed.Contains(p));
        }
    }
}
