using System.Collections.Generic;
using System.Linq;

namespace Tortevik.SqlServerMeta.ServerFeature.Postgresql.Versions
{
    /// <summary>
    /// pg_dump 8.4: no binary-upgrade mode yet (9.0).
    /// Built on the list of pg_dump 9.0.
    /// </summary>
    public class SupportedParametersFor84 : IPgDumpVersionFeatures
    {
        private static readonly string[] Removed = { "--binary-upgrade" };

        public IEnumerable<string> EnumerateParameters()
        {
            return new SupportedParametersFor90().EnumerateParameters().Where(p => !Removed.Contains(p));
        }
    }
}
