/*
 * Chooses the set of pg_dump options for a given pg_dump version and reports which known options
 * that version lacks. Each known version is paired with a feature object in ascending order, and
 * the list is enumerated afresh on every call, which creates new feature objects each time. A
 * version is resolved by exact match first, then by the nearest lower known version, and finally
 * by falling back to the newest entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tortevik.SqlServerMeta.ServerFeature.Postgresql.Versions;

namespace Tortevik.SqlServerMeta.ServerFeature.Postgresql
{
    public static class PgDumpParameterFactory
    {
        /// <summary>
        /// Entries must stay in ascending version order: GetFeatures relies on Last for the newest
        /// version and on LastOrDefault for the nearest lower one.
        /// </summary>
        private static IEnumerable<(Version version, IPgDumpVersionFeatures supportedParameters)> EnumerateKnownVersions()
        {
            yield return (new Version(7, 3), new SupportedParametersFor73());
            yield return (new Version(7, 4), new SupportedParametersFor74());
            yield return (new Version(8, 0), new SupportedParametersFor80());
            yield return (new Version(8, 1), new SupportedParametersFor81());
            yield return (new Version(8, 2), new SupportedParametersFor82());
            yield return (new Version(8, 3), new SupportedParametersFor83());
            yield return (new Version(8, 4), new SupportedParametersFor84());
            yield return (new Version(9, 0), new SupportedParametersFor90());
            yield return (new Version(9, 1), new SupportedParametersFor91());
            yield return (new Version(9, 2), new SupportedParametersFor92());
            yield return (new Version(9, 3), new SupportedParametersFor93());
            yield return (new Version(9, 4), new SupportedParametersFor94());
            yield return (new Version(9, 5), new SupportedParametersFor95());
            yield return (new Version(9, 6), new SupportedParametersFor96());
            yield return (new Version(10, 0), new SupportedParametersFor100());
            yield return (new Version(11, 0), new SupportedParametersFor110());
            yield return (new Version(12, 0), new SupportedParametersFor120());
        }

        private static IPgDumpVersionFeatures GetFeatures(Version version)
        {
            if(version == null)
            {
                // A null version is treated as the newest known one, 12.0.
                var lastFeatures = EnumerateKnownVersions().Last().supportedParameters;
                return lastFeatures;
            }

            // Version's == compares values, so 9.4 matches the 9.4 entry, while 9.4.5 does not
            // because its build number differs.
            var versionFeatures = EnumerateKnownVersions().FirstOrDefault(x => x.version == version);
            // A missing match yields the default tuple, in which both members are null.
            if (versionFeatures.version == null && versionFeatures.supportedParameters == null)
            {
                // Because the list is ascending, this is the greatest known version below the
                // input: 9.4.5 resolves to 9.4, and 13.1 resolves to 12.0.
                var knownVersionLesser = EnumerateKnownVersions().LastOrDefault(x => x.version < version);
                if (knownVersionLesser.version == null && knownVersionLesser.supportedParameters == null)
                {
                    // Reached only for versions below 7.3, such as 7.2, which then get the newest
                    // (12.0) option set rather than the oldest.
                    return EnumerateKnownVersions().Last().supportedParameters;
                }
                return knownVersionLesser.supportedParameters;
            }
            return versionFeatures.supportedParameters;
        }

        public static IEnumerable<string> EnumerateSupportedParameters(Version pgDumpVersion)
        {
            IPgDumpVersionFeatures features = GetFeatures(pgDumpVersion);
            return features.EnumerateParameters();
        }

        public static string[] GetUnsupportedParameters(Version version)
        {
            var supportedParameters = EnumerateSupportedParameters(version);
            // Collects every option listed by any known version, removes duplicates, and keeps
            // those absent from the chosen version's list by exact string comparison, so "-Fc" and
            // "-F" count as separate options. The supported sequence is lazy and is enumerated
            // again for each candidate.
            return EnumerateKnownVersions().SelectMany(x => x.supportedParameters.EnumerateParameters()).Distinct()
                .Where(s => supportedParameters.All(s1 => s1 != s)).ToArray();
        }
    }
}
