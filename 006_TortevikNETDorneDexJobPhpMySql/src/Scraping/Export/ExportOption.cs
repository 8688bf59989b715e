namespace Tortevik.NET.DorneDex.Job.PhpMySql.Scraping.Export
{
    /// <summary>
    /// Describes an export: the target path and the compression to use. Both are fixed once the
    /// object is built.
    /// </summary>
    public class ExportOption
    {
        public ExportOption(string path, Compression compression)
        {
            Path = path;

            Compression = compression;
        }

        /// <summary>
        /// Gzip is used when no compression is given.
        /// </summary>
        public ExportOption(string path) : this(path, Compression.Gzipped)
        {
        }

        public string Path { get; private set; }

        public Compression Compression { get; private set; }
    }
}
