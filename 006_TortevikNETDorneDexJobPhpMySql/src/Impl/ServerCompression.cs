/*
 * Lists compression choices stored as one byte, each tagged by PhpMyAdminParamName with its
 * phpMyAdmin string, such as "gzip" for Gzipped.
 */
using Tortevik.NET.DorneDex.Job.PhpMySql.Scraping.Export.Attributes;

namespace Tortevik.NET.DorneDex.Job.PhpMySql.Impl
{
    public enum ServerCompression : byte
    {
        [PhpMyAdminParamName("none")]
        None = 0,
        [PhpMyAdminParamName("zip")]
        Zipped,
        [PhpMyAdminParamName("gzip")]
        Gzipped,
        [PhpMyAdminParamName("bzip")]
        BZipped
    }
}
