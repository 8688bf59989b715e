/*
 * Static helpers for scraping HTML pages: regex matching with case-insensitive, single-line
 * options, HTML tag stripping and entity decoding, whitespace cleanup, URL and HTML encoding,
 * string joining, and reading a parameter name from an attribute on an enum field. Each member is
 * independent and holds no shared state apart from the precompiled tag regex and the page-name
 * constants. GetIndexPages yields the three page-name constants in a fixed order.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using Tortevik.NET.DorneDex.Job.PhpMySql.Scraping.Export.Attributes;

namespace Tortevik.NET.DorneDex.Job.PhpMySql.Scraping
{
    public static class Extensions
    {
        public const string IndexPage = "index.php";

        public const string MainPage = "main.php";

        public const string UrlPage = "url.php";

        /// <summary>
        /// Matches any text from one angle bracket to the next closing bracket, so it removes tags
        /// and comments without parsing them; a stray "&lt;" in text is taken up to the next
        /// "&gt;".
        /// </summary>
        private static readonly Regex RxHtmlElement = new Regex(@"<[^>]+?>",
                RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Singleline);

        /// <summary>
        /// Keys come from the named name group and values from the named value group of each match.
        /// A repeated name keeps all its values under one key, because NameValueCollection.Add
        /// appends instead of replacing.
        /// </summary>
        public static NameValueCollection ToNameValues(MatchCollection matches, string nameGroup, string valueGroup)
        {
            var nameValues = new NameValueCollection();

            foreach (Match match in matches)
            {
                nameValues.Add(match.Groups[nameGroup].Value, match.Groups[valueGroup].Value);
            }

            return nameValues;
        }

        /// <summary>
        /// Tags are removed before entities are decoded, so an encoded "&amp;lt;b&amp;gt;" survives
        /// as literal "&lt;b&gt;" text instead of being stripped.
        /// </summary>
        public static string StripHtml(string source)
        {
            return HtmlDecode(RemoveHtmlElements(source)).Trim();
        }

        public static string RemoveHtmlElements(string source)
        {
            return RxHtmlElement.Replace(source, string.Empty);
        }

        /// <summary>
        /// The replacements run once each, from longest to shortest. For example, five spaces
        /// become two after the four-space step, then one after the two-space step.
        /// </summary>
        public static string RemoveExtraSpace(string source)
        {
            return source.Replace("      ", " ")
                         .Replace("    ",   " ")
                         .Replace("   ",    " ")
                         .Replace("  ",     " ");
        }

        public static string RemoveTNR(string source)
        {
            return source.Replace("\t", string.Empty)
                         .Replace("\n", string.Empty)
                         .Replace("\r", string.Empty);
        }

        public static string HtmlDecode(string source)
        {
            return HttpUtility.HtmlDecode(source);
        }

        public static string HtmlEncode(string source)
        {
            return HttpUtility.HtmlEncode(source);
        }

        public static string UrlDecode(string source)
        {
            return HttpUtility.UrlDecode(source);
        }

        public static string UrlEncode(string source)
        {
            return HttpUtility.UrlEncode(source);
        }

        /// <summary>
        /// A new Regex is built on every call, so the pattern is interpreted as given, without
        /// escaping; callers must escape literal text themselves.
        /// </summary>
        public static MatchCollection Matches(string content, string pattern, int start)
        {
            Regex regExp = new Regex(pattern, RegexOptions.IgnoreCase | RegexOptions.Singleline);

            return regExp.Matches(content, start);
        }

        public static Match Match(this string content, string pattern)
        {
            Regex regExp = new Regex(pattern, RegexOptions.IgnoreCase | RegexOptions.Singleline);

            return regExp.Match(content, 0);
        }

        public static Match Match(string content, string pattern, int start)
        {
            Regex regExp = new Regex(pattern, RegexOptions.IgnoreCase | RegexOptions.Singleline);

            return regExp.Match(content, start);
        }

        public static string ReplaceRegex(string content, string pattern, string replacement)
        {
            Regex regExp = new Regex(pattern, RegexOptions.IgnoreCase | RegexOptions.Singleline);

            return regExp.Replace(content, replacement);
        }

        /// <summary>
        /// Null and empty items are skipped, and the separator goes only between items that are
        /// kept. For example, ["a", "", "b"] with "," gives "a,b".
        /// </summary>
        public static string Combine(IEnumerable<string> strings, string separator)
        {
            StringBuilder sb = new StringBuilder();

            foreach (var str in strings)
            {
                if (string.IsNullOrEmpty(str))
                {
                    continue;
                }

                if (sb.Length > 0)
                {
                    sb.Append(separator);
                }

                sb.Append(str);
            }

            return sb.ToString();
        }

        /// <summary>
        /// The enum value's field is looked up by name and checked for
        /// PhpMyAdminParamNameAttribute. When the field has none, the value's own name is returned.
        /// </summary>
        public static string GetParamName(this Enum enumValue)
        {
            var customAttribute = (PhpMyAdminParamNameAttribute)Attribute.GetCustomAttribute(
                                                                 enumValue.GetType().GetField(Enum.GetName(enumValue.GetType(), enumValue)),
                                                                 typeof(PhpMyAdminParamNameAttribute));
            if (customAttribute == null)
            {
                return enumValue.ToString();
            }

            return customAttribute.ParamName;
        }

        public static IEnumerable<string> GetIndexPages()
        {
            yield return IndexPage;
            yield return MainPage;
            yield return UrlPage;
        }
    }
}
