using System.Collections.Generic;
using System.Linq;

namespace Tortevik.SqlServerMeta.ServerFeature.Postgresql.Versions
{
    /// <summary>
    /// pg_dump 8.2 takes the same options as 8.3.
    /// Built on the list of pg_dump 8.3.
    /// </summary>
    public class SupportedParametersFor82 : IPgDumpVersionFeatures
    {
        public IEnumerable<string> EnumerateParameters()
        {
            return new SupportedParametersFor83().EnumerateParameters();
        }
    }
}
