using System.Collections.Generic;
using System.Linq;

namespace Tortevik.SqlServerMeta.ServerFeature.Postgresql.Versions
{
    /// <summary>
    /// pg_dump 8.0 takes the same options as 8.1.
    /// Built on the list of pg_dump 8.1.
    /// </summary>
    public class SupportedParametersFor80 : IPgDumpVersionFeatures
    {
        public IEnumerable<string> EnumerateParameters()
        {
            return new SupportedParametersFor81().EnumerateParameters();
        }
    }
}
