/*
 * Lists the pg_dump command-line options accepted by version 10.0, as exact strings that
 * PgDumpParameterFactory compares one by one. Short and long spellings of one option appear as
 * separate entries, usually next to each other. Format values such as "-Fc" are listed as whole
 * strings of their own. Any option missing from this list is reported as unsupported for 10.x once
 * another known version lists it.
 */
using System.Collections.Generic;

namespace Tortevik.SqlServerMeta.ServerFeature.Postgresql.Versions
{
    /// <summary>
    /// Used by PgDumpParameterFactory for every version from 10.0 up to, but not including, 11.0.
    /// </summary>
    public class SupportedParametersFor100: IPgDumpVersionFeatures
    {
        public IEnumerable<string> EnumerateParameters()
        {
            // These combined flag-and-value strings count as separate options from "-F" and
            // "--format", because comparison is by exact string.
            yield return "-Fc";
            yield return "-Fd";

            yield return "-a";
            yield return "--data-only";
            yield return "--section";

            yield return "-b";
            yield return "--blobs";

            // The long forms "--schema" and "--table" are listed apart from their short forms "-n"
            // and "-t", which appear further down.
            yield return "--schema";

            yield return "--table";

            yield return "--schema-only";

            yield return "-B";
            yield return "--no-blobs";

            yield return "-c";
            yield return "--clean";

            yield return "--if-exists";

            yield return "-C";
            yield return "--create";

            yield return "-E";
            yield return "--encoding";

            yield return "-f";
            yield return "--file";

            yield return "-F";
            yield return "--format";

            yield return "-j";
            yield return "--jobs";

            yield return "--no-synchronized-snapshots";

            yield return "-n";

            yield return "-N";
            yield return "--exclude-schema";

            yield return "-o";
            yield return "--oids";

            yield return "-O";
            yield return "--no-owner";

            yield return "-R";
            yield return "--no-reconnect";

            yield return "-s";
            yield return "--exclude-table-data";

            yield return "-S";
            yield return "--superuser";

            yield return "--disable-triggers";

            yield return "-t";

            yield return "-T";
            yield return "--exclude-table";

            yield return "-v";
            yield return "--verbose";

            yield return "-V";
            yield return "--version";

            // Three spellings are listed here for one group, so each one has to be present for
            // each to count as supported.
            yield return "-x";
            yield return "--no-privileges";
            yield return "--no-acl";

            yield return "-Z";
            yield return "--compress";

            yield return "--binary-upgrade";

            yield return "--column-inserts";
            yield return "--attribute-inserts";

            yield return "--disable-dollar-quoting";

            yield return "--enable-row-security";

            yield return "--inserts";

            yield return "--lock-wait-timeout";

            yield return "--no-publications";

            yield return "--no-security-labels";

            yield return "--no-subscriptions";

            yield return "--no-sync";

            yield return "--no-tablespaces";

            yield return "--no-unlogged-table-data";

            yield return "--quote-all-identifiers";

            yield return "--serializable-deferrable";

            yield return "--snapshot";

            yield return "--strict-names";

            yield return "--use-set-session-authorization";

            // The help flags are included, so GetUnsupportedParameters does not flag them for
            // 10.x.
            yield return "-?";
            yield return "--help";

            // Connection options close the list; their place in the sequence does not matter,
            // because lookups only test whether a string is present.
            yield return "-d";
            yield return "--dbname";
            yield return "-h";
            yield return "--host";
            yield return "-p";
            yield return "--port";
            yield return "-U";
            yield return "--username";
            yield return "-w";
            yield return "--no-password";
            yield return "-W";
            yield return "--password";
            yield return "--role";

        }
    }
}
