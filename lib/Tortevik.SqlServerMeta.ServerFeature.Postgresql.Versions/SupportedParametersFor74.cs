using System.Collections.Generic;
using System.Linq;

namespace Tortevik.SqlServerMeta.ServerFeature.Postgresql.Versions
{
    /// <summary>
    /// pg_dump 7.4: no encoding switch and no dollar quoting yet (8.0).
    /// Built on the list of pg_dump 8.0.
    /// </summary>
    public class SupportedParametersFor74 : IPgDumpVersionFeatures
    {
        private static readonly string[] Removed = { "-E", "--encoding", "--disable-dollar-quoting" };

        public IEnumerable<string> EnumerateParameters()
        {
            return new SupportedParametersFor80().EnumerateParameters().Where(p => !Removed.Contains(p));
        }
    }
}
