/*
 * Turns free text into reusable forms: it splits address lists, reduces error messages to
 * templates, rewrites ${href|text} links through a callback and hashes text with SHA-512.
 * GetErrorTemplate chains three rewrites in order. It blanks quoted strings, replaces links with
 * their text, then masks digits, so digits inside quotes or link hrefs vanish instead of becoming
 * X. GetTextHashBase64 builds on GetTextHash.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.Text.RegularExpressions;

namespace Net.Tortevik.DorneDex.Tools.Parser
{
    public static class ParserHelper
    {
        /// <summary>
        /// Both parts are required and may not contain '|', '{' or '}'; e.g. "${Task|1}" gives href
        /// "Task" and text "1".
        /// </summary>
        private static readonly Regex _linkRE =
            new Regex(@"\$\{(?'href'[^|{}]+)\|(?'text'[^|{}]+)\}",
                RegexOptions.Multiline | RegexOptions.IgnoreCase);

        private static readonly Regex _quotedTextRE =
            new Regex(@"""([^""])*""",
                RegexOptions.Multiline | RegexOptions.IgnoreCase);

        private static readonly Regex _digitsRE =
            new Regex(@"[0-9]",
                RegexOptions.Multiline | RegexOptions.IgnoreCase);

        public static string[] ParseEmailAddresses(string s)
        {
            // Commas, semicolons and spaces all separate, and empty pieces from doubled separators
            // are dropped, so "a@x, b@y;" yields two entries.
            return s.Split(new[] { ',', ';', ' ' })
                .Select(p => p.Trim())
                .Where(p => !string.IsNullOrEmpty(p))
                .ToArray();
        }

        public static string GetErrorTemplate(string source)
        {
            try
            {
                // Order matters: quotes are blanked first so their digits are removed, not masked.
                source = _quotedTextRE.Replace(source, @"""""");
                source = ReplacePrinoraUri(source, (uri, text) => text);
                // E.g. "Error 404 in "file1"" becomes "Error XXX in """.
                source = _digitsRE.Replace(source, @"X");
            }
            catch
            {
            }
            return source;
        }

        [Obsolete]
        public static string ReplaceDigits(string source, Func<string, string> funck)
        {
            // 1. Get all digits
            foreach(Match m in new Regex(@"[0-9]").Matches(source))
            {
                var d = m.Value;
                // String.Replace changes every occurrence of that digit in the whole string, not
                // only this match.
                source = source.Replace(d, funck(d));
            }

            return source;
        }

        [Obsolete]
        public static string ReplacePrinoraUri_old(string source, Func<string, string, string> func)
        {
            // Unlike _linkRE, the '|' and text are optional here, so "${Task}" matches with empty
            // text.
            var re = new Regex(@"\${(?<href>[^\|]+)\|?(?<text>[^}]+)?}", RegexOptions.Compiled);
            foreach (Match m in re.Matches(source))
            {
                //...Tasks\:testBackup1${Task|1}
                var matched = m.Value;

                var href = m.Groups["href"].Success ? m.Groups["href"].Value : string.Empty;
                var text = m.Groups["text"].Success ? m.Groups["text"].Value : string.Empty;

                source = source.Replace(matched, func(href, text));
            }
            return source;
        }

        public static string ReplacePrinoraUri(string source, Func<string, string, string> func)
        {
            // The evaluator rewrites each match once and its output is not rescanned. A null func
            // leaves every link as it was.
            return _linkRE.Replace(source, (Match m) =>
            {
                if (func == null)
                    return m.Value;

                var href = m.Groups["href"].Success ? m.Groups["href"].Value : string.Empty;
                var text = m.Groups["text"].Success ? m.Groups["text"].Value : string.Empty;

                return func(href, text);
            });
        }

        [Obsolete]
        private static string RemoveEntries(string source, char splitChar)
        {
            string res = string.Empty;
            string[] split = source.Split(new[] { splitChar });
            int length = split.Length;
            for (int i = 0; i < length; i += 2)
            {
                if (i != 0)
                    res += splitChar;
                res += split[i];
                if (i + 2 < length) res += splitChar;
            }
            return res;
        }

        public static byte[] GetTextHash(string s)
        {
            byte[] rv = null;
            if (!string.IsNullOrEmpty(s))
            {
                using (SHA512 sHA = SHA512.Create())
                {
                    // Hashes the UTF-16LE bytes from Encoding.Unicode, so the result differs from
                    // a UTF-8 hash of the same text. Null or empty input yields null.
                    rv = sHA.ComputeHash(Encoding.Unicode.GetBytes(s));
                }
            }
            return rv;
        }

        public static string GetTextHashBase64(string s)
        {
            string rv;
            byte[] hash = GetTextHash(s);
            // Null or empty text is returned as given; otherwise the 64-byte digest becomes an
            // 88-character Base64 string.
            if (hash == null)
            {
                rv = s;
            }
            else
            {
                rv = Convert.ToBase64String(hash);
            }
            return rv;
        }
    }
}
