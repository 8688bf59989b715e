/*
 * Gathers phpMyAdmin and database server version details by scraping list items with known ids
 * from phpMyAdmin pages. GetVersion tries the endpoint itself first, then each page from
 * Scraping.Extensions.GetIndexPages, stopping at the first page that yields any non-empty value.
 * Scraper web errors are collected per page and thrown together as an AggregateException when the
 * search ends on one, while any other exception stops the search at once.
 * ExtractStartPagePmaVersion pulls the PMA_VERSION string out of raw page text with a regex.
 */
using NLog;
using Tortevik.NET.DorneDex.Job.PhpMySql.Handlers.Token;
using Tortevik.NET.DorneDex.Job.PhpMySql.Scraping;
using Tortevik.NET.DorneDex.Job.PhpMySql.Scraping.Exceptions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

namespace Tortevik.NET.DorneDex.Job.PhpMySql.Handlers.Common.Helper
{
    public static class VersionHelper
    {
        private static Logger Log => LogManager.GetCurrentClassLogger();

        public static Dictionary<string, string> GetVersion(PhpMyAdminToken phpMyAdminToken, string authQuery)
        {
            // Union puts the empty string first, which stands for the endpoint URL itself, and
            // drops duplicate page names.
            var pages = Enumerable.Union(new[] { string.Empty }, Scraping.Extensions.GetIndexPages());

            Log.Debug("{0}. PhpMyAdminToken: \"{1}\"", nameof(GetVersion), phpMyAdminToken);

            Dictionary<string, string> result = new Dictionary<string, string>();

            List<Exception> exceptions = null;

            foreach (string page in pages)
            {
                Log.Debug("{0}. Trying to get version... Page: \"{1}\"", nameof(GetVersion), page);

                string url = string.IsNullOrEmpty(page) ? phpMyAdminToken.EndPoint : HttpWebHelper.ChangePage(phpMyAdminToken.EndPoint, page);

                try
                {
                    var token = phpMyAdminToken.Token;

                    // Without a token the page is fetched plainly, otherwise with authQuery as the
                    // query; these requests pass CancellationToken.None, so they ignore
                    // cancellation.
                    HtmlContent content =
                        string.IsNullOrEmpty(token) ? phpMyAdminToken.Scraper.Get(url, CancellationToken.None) : phpMyAdminToken.Scraper.Get(url, authQuery, CancellationToken.None);

                    bool ParaseAndSaveParam(string paramName)
                    {
                        // Splits the item's text on ':' and takes the second piece, or the whole
                        // text when there is no colon, so "Server version: 8.0.36" is stored as
                        // "8.0.36" after trimming and newline removal. Empty values are not
                        // stored, and the function returns false for them.
                        string[] value = content.GetTagTextByAttrVal("li", "id", paramName).Split(new[] { ':' });
                        string val = value.Length < 2 ? value[0] : value[1];
                        if (string.IsNullOrEmpty(val))
                        {
                            return false;
                        }

                        if (result.ContainsKey(paramName))
                        {
                            result[paramName] = val.Trim().Replace("\n", string.Empty);
                        }
                        else
                        {
                            result.Add(paramName, val.Trim().Replace("\n", string.Empty));
                        }

                        return true;
                    }

                    ParaseAndSaveParam("li_server_version");
                    ParaseAndSaveParam("li_mysql_proto");
                    ParaseAndSaveParam("li_select_mysql_charset");
                    ParaseAndSaveParam("li_web_server_software");
                    ParaseAndSaveParam("li_mysql_client_version");
                    ParaseAndSaveParam("li_used_php_extension");

                    // When the list item is absent or empty, the PMA_VERSION parameter read from
                    // the page content is stored under the same key instead.
                    if (!ParaseAndSaveParam("li_pma_version"))
                    {
                        var pma_version = content.GetParamValue("PMA_VERSION");
                        if (!string.IsNullOrEmpty(pma_version))
                        {
                            result.Add("li_pma_version", pma_version);
                        }
                    }

                    // A page read without a scraper error discards the errors collected so far.
                    exceptions = null;

                    // Since empty values are never stored, this breaks as soon as any key has been
                    // stored; an empty dictionary makes All true, and the loop moves on to the
                    // next page.
                    if (!result.All(pair => string.IsNullOrEmpty(pair.Value)))
                    {
                        break;
                    }
                }
                catch (ScraperWebException swex)
                {
                    Log.Error(swex, nameof(GetVersion));
                    // Any values stored from the failing page before the error are discarded.
                    result.Clear();
                    if (exceptions == null)
                    {
                        exceptions = new List<Exception>();
                    }

                    exceptions.Add(new InvalidOperationException("Can't read phpMyAdmin version on " + page + " page.", swex));
                }
                catch (Exception ex)
                {
                    Log.Error(ex, nameof(GetVersion));
                    throw;
                }
            }

            // Errors are thrown only when the last page tried failed with a scraper error; a
            // search that reads every page without finding a value returns an empty dictionary.
            if (exceptions != null)
            {
                var ae = new AggregateException("Can't read phpMyAdmin version.", exceptions);
                Log.Error(ae, "{0}. Throwing exception...", nameof(GetVersion));
                throw ae;
            }

            Log.Debug("{0}. Return: \"{1}\"", nameof(GetVersion), result);
            return result;
        }

        /// <summary>
        /// The lookbehind and lookahead keep the surrounding text out of the match, and the lazy
        /// .*? stops at the first closing quote, so 'PMA_VERSION:"5.2.1"' gives 5.2.1. When nothing
        /// matches, an empty string is returned.
        /// </summary>
        internal static string ExtractStartPagePmaVersion(string content)
        {
            Regex reg = new Regex("(?<=PMA_VERSION:\").*?(?=\")");
            Match match = reg.Match(content);
            if (!match.Success)
                return string.Empty;

            return match.Value;
        }
    }
}
