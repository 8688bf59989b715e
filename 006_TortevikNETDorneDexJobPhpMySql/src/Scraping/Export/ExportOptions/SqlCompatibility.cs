namespace Tortevik.NET.DorneDex.Job.PhpMySql.Scraping.Export.ExportOptions
{
    using Attribs = Attributes;

    /// <summary>
    /// Represents the result sql server compatibility type.
    /// </summary>
    public enum SqlCompatibility : byte
    {
        /// <summary> No compatibility. </summary>
        [Attribs.PhpMyAdminParamName("NONE")]
        NONE = 0,

        /// <summary> playback ANSI SQL</summary>
        [Attribs.PhpMyAdminParamName("ANSI")]
        ANSI,

        /// <summary> playback DB2 SQL </summary>
        [Attribs.PhpMyAdminParamName("DB2")]
        DB2,

        /// <summary> playback MAXDB SQL </summary>
        [Attribs.PhpMyAdminParamName("MAXDB")]
        MAXDB,

        /// <summary> playback MySQL 3.22 SQL </summary>
        [Attribs.PhpMyAdminParamName("MYSQL323")]
        MYSQL323,

        /// <summary> playback MySQL 4.0 SQL </summary>
        [Attribs.PhpMyAdminParamName("MYSQL40")]
        MYSQL40,

        /// <summary> playback MS SQL SQL </summary>
        [Attribs.PhpMyAdminParamName("MSSQL")]
        MSSQL,

        /// <summary> playback Oracle SQL </summary>
        [Attribs.PhpMyAdminParamName("ORACLE")]
        ORACLE,

        /// <summary> playback MySQL SQL </summary>
        [Attribs.PhpMyAdminParamName("TRADITIONAL")]
        TRADITIONAL
    }
}
