/*
 * Holds one HTML page as text or bytes and pulls pieces out of it with regular expressions instead
 * of a DOM parser. The single-value getters search the whole text once and return an empty string,
 * or null for anchor text, when nothing matches. GetTagContentByAttrVal finds an opening tag, then
 * balances nested open and close tags of the same name to cut out its inner HTML. The cut is
 * wrapped in a new HtmlContent, so GetTagContentsByAttrVal and GetTableByAttrVal can search the
 * pieces in turn: a table, then its rows, then its cells.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace Tortevik.NET.DorneDex.Job.PhpMySql.Scraping
{
    public class HtmlContent
    {
        /// <summary>
        /// Only the string constructor sets this field. The regex helpers read it directly, so
        /// objects built from a stream or bytes search an empty string.
        /// </summary>
        protected string Content = string.Empty;

        public HtmlContent(Stream stream)
        {
            Stream = stream;
        }

        public Stream Stream { get; }

        public byte[] Data { get; }

        public HtmlContent(string html)
        {
            Content = html;
        }

        public HtmlContent(byte[] d)
        {
            Data = d;
        }

        public override string ToString()
        {
            if (!string.IsNullOrEmpty(Content))
            {
                return Content;
            }
            // Reached when Content is empty, so Data, when set, is decoded as UTF-8.
            return Data == null ? Content : new UTF8Encoding().GetString(Data);
        }

        /// <summary>
        /// The text is inserted into the pattern unescaped and may have one whitespace character on
        /// either side. Unlike the other getters, this one returns null when no anchor matches.
        /// </summary>
        public string GetUrlByAnchorText(string text)
        {
            string pattern = @"<a.*?href=""(?'url'.*?)"".*?>\s?" + text + @"\s?<" + Regex.Escape("/") + "a>";
            Match match = Regex.Match(Content, pattern, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            return (match.Success && match.Groups["url"].Success)
                            ? match.Groups["url"].Value
                            : null;
        }

        public string GetUrlByAnchorId(string id)
        {
            // The lookbehind needs the id attribute to appear before href in the same tag. Only
            // the href value is returned, and an empty href does not match.
            Match match = Regex.Match(Content, "(?<=<a[^>]*?id=\"" + id + "\"[^>]*?href=\")[^\"]+?(?=\"[^>]*?>)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (!match.Success)
            {
                return string.Empty;
            }

            return match.Value;
        }

        public string GetValueOfInputByName(string name)
        {
            // The name attribute must come before value in the tag. An empty value does not match
            // the "[^\"]+?" part, so it gives the same empty string as a missing input.
            Match match = Regex.Match(Content, "(?<=<input[^>]*?name=\"" + name + "\"[^>]*?value=\")[^\"]+?(?=\"[^>]*?>)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (!match.Success)
            {
                return string.Empty;
            }

            return match.Value;
        }

        public string GetTagTextByAttrVal(string tag, string attr, string value)
        {
            // The quote around the value is optional, and the value must be followed by a quote or
            // whitespace. The text runs up to the first closing tag of the same name, so a nested
            // element of that tag cuts it short; any inner tags are then stripped.
            Match match = Regex.Match(Content, string.Format(@"(?<=<{0}[^>]*?{1}=['""]??{2}['""\s][^>]*?>).+?(?=</{0}>)", tag, attr, value), RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (!match.Success)
            {
                return string.Empty;
            }

            return Extensions.RemoveHtmlElements(match.Value);
        }

        public string GetParamValue(string paramName)
        {
            // Looks for the form paramName:"..." and returns the quoted part. For example,
            // token:"abc" gives abc.
            Match match = Regex.Match(Content, paramName + @":""(.*?)""", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (!match.Success)
            {
                return string.Empty;
            }

            return match.Groups[1].Value;
        }

        public HtmlContent GetTagContentByAttrVal(string tag, string attr, string value, int start, out int pos)
        {
            // pos is returned as an index into the full Content, while all matching here is done
            // on the text that follows start.
            string strCut = start < Content.Length 
                ? Content.Substring(start) 
                : string.Empty;
            // If a self-closing form of the tag, with the attribute when one is given, appears
            // anywhere after start, the method returns null and pos -1 without looking for an open
            // tag.
            if (Regex.IsMatch(strCut, string.IsNullOrEmpty(attr)
                ? @"<\s*?" + tag + @"(/|\s+[^>/]*?/)\s*?>"
                : @"<\s*?" + tag + @"\s+?[^>/]*?" + attr + @"\s*?=\s*?(?<quot>\s*?|'|"")" + value + @"\k<quot>[^>/]*?/\s*?>", RegexOptions.IgnoreCase | RegexOptions.Singleline))
            {
                pos = -1;

                return null;
            }

            Match match = Regex.Match(strCut, string.IsNullOrEmpty(attr)
                ? @"<\s*?" + tag + @"(>|\s+[^>]*?>)"
                : @"<\s*?" + tag + @"\s+?[^>/]*?" + attr + @"\s*?=\s*?(?<quot>\s*?|'|"")" + value + @"\k<quot>[^>]*?>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (!match.Success)
            {
                pos = -1;

                return null;
            }

            pos = match.Index + start;
            int tagStart = (match.Index + match.Value.Length);
            // The opening-tag pattern skips tags ending in "/>", so only tags that need a closing
            // tag take part in the nesting count.
            MatchCollection openTagMatches = Regex.Matches(strCut.Substring(tagStart), @"<\s*?" + tag + @"(\s+?[^>]*?[^/])?>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            MatchCollection closeTagMatches = Regex.Matches(strCut.Substring(tagStart), @"</\s*?" + tag + @"\s*?>", RegexOptions.IgnoreCase | RegexOptions.Singleline);

            int o = 0;
            int c = 0;
            int openTag = 0;

            int len = strCut.Length - tagStart;
            // This walk pairs close tags with nested opens. An open tag that comes before the
            // current close tag adds one nesting level, and a close tag removes one; the first
            // close tag reached at level zero ends the element. For the remainder
            // "<div>a</div>b</div>", the open tag at 0 is counted, the close at 6 balances it, and
            // the close at 13 gives len 13, returning "<div>a</div>b". With no matching close tag,
            // everything to the end is returned.
            while (c < closeTagMatches.Count)
            {
                if (o < openTagMatches.Count && closeTagMatches[c].Index >= openTagMatches[o].Index)
                {
                    ++o;
                    ++openTag;

                    continue;
                }

                if (openTag > 0)
                {
                    ++c;
                    --openTag;
                    continue;
                }

                len = closeTagMatches[c].Index;

                break;
            }

            return new HtmlContent(strCut.Substring(tagStart, len));
        }

        public HtmlContent GetTagContentByAttrVal(string tag, string attr, string value)
        {
            int pos;

            return GetTagContentByAttrVal(tag, attr, value, 0, out pos);
        }

        public List<HtmlContent> GetTagContentsByAttrVal(string tag, string attr, string value)
        {
            List<HtmlContent> contents = new List<HtmlContent>();
            int start = 0;

            while (true)
            {
                int pos;
                var content = GetTagContentByAttrVal(tag, attr, value, start, out pos);
                if (content == null || pos < 0)
                {
                    break;
                }
                contents.Add(content);

                // The next search starts past the opening tag's position by the length of the
                // returned inner text, and by at least one character, so the loop always moves
                // forward and ends once no further match is found.
                start = pos + Math.Max(content.ToString().Length, 1);
            }

            return contents;
        }

        public string[][] GetTableByAttrVal(string attr, string value, bool stripHtml)
        {
            var tableContent = GetTagContentByAttrVal("table", attr, value);
            if (tableContent == null)
            {
                return null;
            }

            // Rows are found only by tr and cells only by td, so th cells are not collected. Rows
            // may differ in length, and null is returned only when the table itself is not found.
            var rowList = tableContent.GetTagContentsByAttrVal("tr", null, null);
            var rows = new string[rowList.Count][];

            int i = 0;
            foreach (var row in rowList)
            {
                var columnList = row.GetTagContentsByAttrVal("td", null, null);

                rows[i] = new string[columnList.Count];

                int j = 0;
                foreach (var cell in columnList)
                {
                    var value_cell = stripHtml
                        ? Extensions.HtmlDecode(Extensions.RemoveHtmlElements(cell.ToString())).Trim()
                        : cell.ToString();
                    
                    rows[i][j++] = value_cell;
                }

                ++i;
            }

            return rows;
        }

        public string FirstStringMatch(string pattern)
        {
            Match match = Regex.Match(Content, pattern, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (!match.Success)
            {
                return string.Empty;
            }

            return match.Value;
        }

        public Match Match(string pattern)
        {
            return Regex.Match(Content, pattern, RegexOptions.IgnoreCase | RegexOptions.Singleline);
        }

        public MatchCollection Matches(string pattern)
        {
            return Regex.Matches(Content, pattern, RegexOptions.IgnoreCase | RegexOptions.Singleline);
        }

        /// <summary>
        /// start is an index into Content where the regex begins scanning. Lookbehinds in the
        /// pattern can still see the text before start.
        /// </summary>
        public MatchCollection Matches(string pattern, int start)
        {
            Regex regExp = new Regex(pattern, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            return regExp.Matches(Content, start);
        }
    }
}
