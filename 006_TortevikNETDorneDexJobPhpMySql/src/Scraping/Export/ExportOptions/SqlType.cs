namespace Tortevik.NET.DorneDex.Job.PhpMySql.Scraping.Export.ExportOptions
{
    using Attribs = Attributes;

    /// <summary>
    /// Represents the result sql insert format type.
    /// </summary>
    public enum SqlType : byte
    {
        /// <summary> Insert new records. </summary>
        [Attribs.PhpMyAdminParamName("INSERT")]
        INSERT = 0,

        /// <summary> Update existing records. </summary>
        [Attribs.PhpMyAdminParamName("UPDATE")]
        UPDATE,

        /// <summary> Replace existing records. </summary>
        [Attribs.PhpMyAdminParamName("REPLACE")]
        REPLACE
    }
}
