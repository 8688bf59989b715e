using System.Collections.Generic;
using System.Linq;

namespace Tortevik.SqlServerMeta.ServerFeature.Postgresql.Versions
{
    /// <summary>
    /// pg_dump 7.3 takes the same options as 7.4.
    /// Built on the list of pg_dump 7.4.
    /// </summary>
    public class SupportedParametersFor73 : IPgDumpVersionFeatures
    {
        public IEnumerable<string> EnumerateParameters()
        {
            return new SupportedParametersFor74().EnumerateParameters();
        }
    }
}
