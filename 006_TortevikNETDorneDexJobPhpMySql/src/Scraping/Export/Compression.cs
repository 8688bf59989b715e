namespace Tortevik.NET.DorneDex.Job.PhpMySql.Scraping.Export
{
    using Attribs = Attributes;

    /// <summary>
    /// Represents the result file compression type.
    /// </summary>
    public enum Compression : byte
    {
        /// <summary> Uncompressed, plain text file. </summary>
        [Attribs.PhpMyAdminParamName("none")]
        None = 0,

        /// <summary> Compressed with a .zip archiver. </summary>
        [Attribs.PhpMyAdminParamName("zip")]
        Zipped,

        /// <summary> Compressed with a .gzip archiver. </summary>
        [Attribs.PhpMyAdminParamName("gzip")]
        Gzipped,

        /// <summary> Compressed with a .bzip archiver. </summary>
        [Attribs.PhpMyAdminParamName("bzip")]
        BZipped
    }
}
