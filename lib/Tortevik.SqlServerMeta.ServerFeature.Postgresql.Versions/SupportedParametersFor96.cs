using System.Collections.Generic;
using System.Linq;

namespace Tortevik.SqlServerMeta.ServerFeature.Postgresql.Versions
{
    /// <summary>
    /// pg_dump 9.6: the options that came with version 10 (no blobs, publications, subscriptions, sync) are not there yet.
    /// Built on the list of pg_dump 10.
    /// </summary>
    public class SupportedParametersFor96 : IPgDumpVersionFeatures
    {
        private static readonly string[] Removed = { "-B", "--no-blobs", "--no-publications", "--no-subscriptions", "--no-sync" };

        public IEnumerable<string> EnumerateParameters()
        {
            return new SupportedParametersFor100().EnumerateParameters().Where(p => !Removed.Contains(p));
        }
    }
}
