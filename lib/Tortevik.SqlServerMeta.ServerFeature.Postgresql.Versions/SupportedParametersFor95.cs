using System.Collections.Generic;
using System.Linq;

namespace Tortevik.SqlServerMeta.ServerFeature.Postgresql.Versions
{
    /// <summary>
    /// pg_dump 9.5: no strict name matching yet (9.6).
    /// Built on the list of pg_dump 9.6.
    /// </summary>
    public class SupportedParametersFor95 : IPgDumpVersionFeatures
    {
        private static readonly string[] Removed = { "--strict-names" };

        public IEnumerable<string> EnumerateParameters()
        {
            return new SupportedParametersFor96().EnumerateParameters().Where(p => !Removed.Contains(p));
        }
    }
}
