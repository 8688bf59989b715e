/*
 * Lists the text encodings a result file can be written in, pairing each member with the charset
 * string in its PhpMyAdminParamName attribute. That string can differ from the member name by
 * hyphens and case. The enum is int-backed, and its numbers do not follow declaration order.
 */
namespace Tortevik.NET.DorneDex.Job.PhpMySql.Scraping.Export.ExportOptions
{
    using Attribs = Attributes;

    /// <summary>
    /// Represents the result file encoding.
    /// </summary>
    public enum FileCharSet : int
    {
        [Attribs.PhpMyAdminParamName("iso-8859-1")] iso_8859_1 = 1,
        [Attribs.PhpMyAdminParamName("iso-8859-2")] iso_8859_2 = 2,
        [Attribs.PhpMyAdminParamName("iso-8859-3")] iso_8859_3 = 3,
        [Attribs.PhpMyAdminParamName("iso-8859-4")] iso_8859_4 = 4,
        [Attribs.PhpMyAdminParamName("iso-8859-5")] iso_8859_5 = 5,
        /// <summary>
        /// Holds 0, so default(FileCharSet), an unset field of this type, or a cast from 0 all
        /// yield iso-8859-6, not iso-8859-1; the ISO members after it resume counting at 6.
        /// </summary>
        [Attribs.PhpMyAdminParamName("iso-8859-6")] iso_8859_6 = 0,
        [Attribs.PhpMyAdminParamName("iso-8859-7")] iso_8859_7 = 6,
        [Attribs.PhpMyAdminParamName("iso-8859-8")] iso_8859_8 = 7,
        [Attribs.PhpMyAdminParamName("iso-8859-9")] iso_8859_9 = 8,
        [Attribs.PhpMyAdminParamName("iso-8859-10")] iso_8859_10 = 9,
        [Attribs.PhpMyAdminParamName("iso-8859-11")] iso_8859_11 = 10,
        [Attribs.PhpMyAdminParamName("iso-8859-12")] iso_8859_12 = 11,
        [Attribs.PhpMyAdminParamName("iso-8859-13")] iso_8859_13 = 12,
        [Attribs.PhpMyAdminParamName("iso-8859-14")] iso_8859_14 = 13,
        [Attribs.PhpMyAdminParamName("iso-8859-15")] iso_8859_15 = 14,
        /// <summary>
        /// Numbering continues from 15 with no gaps up to 30; only the 1250, 1251, 1252, 1256 and
        /// 1257 Windows code pages are listed.
        /// </summary>
        [Attribs.PhpMyAdminParamName("windows-1250")] windows_1250 = 15,
        [Attribs.PhpMyAdminParamName("windows-1251")] windows_1251 = 16,
        [Attribs.PhpMyAdminParamName("windows-1252")] windows_1252 = 17,
        [Attribs.PhpMyAdminParamName("windows-1256")] windows_1256 = 18,
        [Attribs.PhpMyAdminParamName("windows-1257")] windows_1257 = 19,
        [Attribs.PhpMyAdminParamName("koi8-r")] koi8_r = 20,
        [Attribs.PhpMyAdminParamName("big5")] big5 = 21,
        [Attribs.PhpMyAdminParamName("gb2312")] gb2312 = 22,
        [Attribs.PhpMyAdminParamName("utf-16")] utf_16 = 23,
        [Attribs.PhpMyAdminParamName("utf-8")] utf_8 = 24,
        [Attribs.PhpMyAdminParamName("utf-7")] utf_7 = 25,
        [Attribs.PhpMyAdminParamName("x-user-defined")] x_user_defined = 26,
        [Attribs.PhpMyAdminParamName("euc-jp")] euc_jp = 27,
        [Attribs.PhpMyAdminParamName("ks_c_5601-1987")] ks_c_5601_1987 = 28,
        [Attribs.PhpMyAdminParamName("tis-620")] tis_620 = 29,
        /// <summary>
        /// Unlike the other entries, this attribute string is upper case, matching its member name.
        /// </summary>
        [Attribs.PhpMyAdminParamName("SHIFT_JIS")] SHIFT_JIS = 30,
    }
}
