/*
 * Contract for types that list pg_dump parameter strings as a sequence.
 */
using System.Collections.Generic;

namespace Tortevik.SqlServerMeta.ServerFeature.Postgresql
{
    public interface IPgDumpVersionFeatures
    {
        IEnumerable<string> EnumerateParameters();
    }
}
