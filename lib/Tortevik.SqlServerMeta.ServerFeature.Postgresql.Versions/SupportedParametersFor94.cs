using System.Collections.Generic;
using System.Linq;

namespace Tortevik.SqlServerMeta.ServerFeature.Postgresql.Versions
{
    /// <summary>
    /// pg_dump 9.4: no row security or snapshot option yet (9.5).
    /// Built on the list of pg_dump 9.5.
    /// </summary>
    public class SupportedParametersFor94 : IPgDumpVersionFeatures
    {
        private static readonly string[] Removed = { "--enable-row-security", "--snapshot" };

        public IEnumerable<string> EnumerateParameters()
        {
            return new SupportedParametersFor95().EnumerateParameters().Where(p => !Removed.Contains(p));
        }
    }
}
