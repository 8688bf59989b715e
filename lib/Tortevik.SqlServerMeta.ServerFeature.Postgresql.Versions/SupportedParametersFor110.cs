using System.Collections.Generic;
using System.Linq;

namespace Tortevik.SqlServerMeta.ServerFeature.Postgresql.Versions
{
    /// <summary>
    /// pg_dump 11 adds partition-root loading and the option to leave out comments.
    /// Built on the list of pg_dump 10.
    /// </summary>
    public class SupportedParametersFor110 : IPgDumpVersionFeatures
    {
        private static readonly string[] Added = { "--load-via-partition-root", "--no-comments" };

        public IEnumerable<string> EnumerateParameters()
        {
            return new SupportedParametersFor100().EnumerateParameters().Concat(Added);
        }
    }
}
