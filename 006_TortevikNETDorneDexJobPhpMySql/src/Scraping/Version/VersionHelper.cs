/*
 * Reads version details from the info list of a phpMyAdmin index page into a dictionary keyed by
 * the li element ids. Each page from Extensions.GetIndexPages is tried in turn with the token's
 * Scraper and token, and the first page where all seven items parse ends the loop. A
 * ScraperWebException only records the failure and moves on to the next page, while any other
 * error, including a parse failure, is rethrown at once. If every page failed with
 * ScraperWebException, the collected errors are thrown as one AggregateException. With no index
 * pages, an empty dictionary is returned.
 */
using System;
using NLog;
using System.Collections.Generic;
using System.Linq;
using Tortevik.NET.DorneDex.Job.PhpMySql.Scraping.Exceptions;
using Tortevik.NET.DorneDex.Job.PhpMySql.Scraping.Token;

namespace Tortevik.NET.DorneDex.Job.PhpMySql.Scraping.Version
{
    public static class VersionHelper
    {
        private static Logger Log => LogManager.GetCurrentClassLogger();

        public static Dictionary<string, string> GetVersion(PhpMyAdminToken phpMyAdminToken)
        {
            var indexPages = Extensions.GetIndexPages().ToArray();
            Log.Debug(nameof(GetVersion));

            var result = new Dictionary<string, string>();
            List<Exception> exceptions = null;

            foreach (string indexPage in indexPages)
            {
                Log.Trace("{0}. Trying to get version... Page: \"{1}\"", nameof(GetVersion), indexPage);
                string url = Tools.ChangePage(phpMyAdminToken.EndPoint, indexPage);

                try
                {
                    var content = phpMyAdminToken.Scraper.Get(url, "token=" + phpMyAdminToken.Token);

                    void ParaseAndSaveParam(string paramName)
                    {
                        var text = content.GetTagTextByAttrVal("li", "id", paramName).Split(':');
                        // Keeps only the text between the first and second colon, or the whole
                        // text when there is no colon. For example, "Server charset: UTF-8" gives
                        // "UTF-8" after trimming, and newlines are then removed.
                        var fullIdent = text.Length < 2 ? text[0] : text[1];
                        result.Add(paramName, fullIdent.Trim().Replace("\n", string.Empty));
                    }

                    try
                    {
                        ParaseAndSaveParam("li_server_version");

                        ParaseAndSaveParam("li_mysql_proto");

                        ParaseAndSaveParam("li_select_mysql_charset");

                        ParaseAndSaveParam("li_web_server_software");

                        ParaseAndSaveParam("li_mysql_client_version");

                        ParaseAndSaveParam("li_used_php_extension");

                        ParaseAndSaveParam("li_pma_version");
                    }
                    catch (Exception exception)
                    {
                        // A ScraperWebException raised while parsing is wrapped here, so it is
                        // rethrown instead of moving on to the next page.
                        throw new InvalidOperationException("Can't parse phpMyAdmin version", exception);
                    }

                    // Discards failures from earlier pages so that a later success is returned
                    // instead of the aggregate.
                    exceptions = null;

                    break;
                }
                catch (ScraperWebException exception)
                {
                    Log.Error(exception, nameof(GetVersion));
                    // Clearing the dictionary lets the next page start empty; otherwise Add would
                    // throw on keys saved before the failure.
                    result.Clear();

                    if (exceptions == null)
                        exceptions = new List<Exception>();

                    exceptions.Add(new InvalidOperationException("Can't get phpMyAdmin version on " + indexPage + " page", exception));
                }
                catch (Exception exception)
                {
                    Log.Error(exception, nameof(GetVersion));
                    throw;
                }
            }

            if (exceptions != null)
            {
                var ex = new AggregateException("Can't get phpMyAdmin version", exceptions);
                Log.Error(ex, "{0}. Throwing exception...", nameof(GetVersion));
                throw ex;
            }

            Log.Trace("{0}. Return: \"{1}\"", nameof(GetVersion), result);

            return result;
        }

    }
}
