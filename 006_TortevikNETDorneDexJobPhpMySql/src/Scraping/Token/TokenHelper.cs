/*
 * Obtains a phpMyAdmin session token together with the Scraper that makes later requests. GetToken
 * tries the given address and, on any exception, retries once with the address from Tools.FixUrl;
 * a second failure propagates. GetTokenRaw first looks for the token in the index page's script.
 * If it is absent, GetTokenRaw posts the login form to each index page in turn until one request
 * returns, then reloads the address and reads the token from the script or a hidden input.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using NLog;
using Tortevik.NET.DorneDex.Job.PhpMySql.Scraping.Exceptions;

namespace Tortevik.NET.DorneDex.Job.PhpMySql.Scraping.Token
{
    internal static class TokenHelper
    {
        private static Logger Log
        {
            get { return LogManager.GetCurrentClassLogger(); }
        }

        internal static string GetToken(string user, string password, string url, out Scraper scraper, int? timeout)
        {
            Log.Debug($"{nameof(GetToken)}. User: \"{user}\"; PasswordLength: \"{password?.Length}\"; Url: \"{url}\"");

            string tkn;
            try
            {
                tkn = GetTokenRaw(user, password, url, out scraper, timeout);
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(GetToken));

                var fixedUrl = Tools.FixUrl(url);
                Log.Trace("{0}. Trying to get token using new address... Url: \"{1}\"", nameof(GetToken), fixedUrl);
                tkn = GetTokenRaw(user, password, fixedUrl, out scraper, timeout);
            }

            Log.Debug($"{nameof(GetToken)}. Return: \"{tkn}\"");

            return tkn;
        }

        private static string GetTokenRaw(string user, string password, string url, out Scraper scraper, int? timeout)
        {
            const string indexName = "index.php";
            var page = Tools.ChangePage(url, indexName);

            // The same credentials are also set as basic user and password on the Scraper, which
            // is handed to the caller through the out parameter.
            scraper = new Scraper
            {
                BasicUser = user,
                BasicPassword = password
            };

            var content = scraper.Get(page, timeout);

            // The lookbehind and lookahead keep only the word characters between "var token = '"
            // and "';", so "var token = 'a1b2';" yields "a1b2".
            var mtchToken = content.Match(@"(?<=var token = ')\w+(?=';)");

            if (!mtchToken.Success)
            {
                var t = content.GetValueOfInputByName("token");

                // Escaping stops characters such as & or = in the credentials from splitting form
                // fields. A null credential is sent as an empty value.
                var encUser = Uri.EscapeDataString(user ?? string.Empty);
                var encPassword = Uri.EscapeDataString(password ?? string.Empty);

                // The form token from the login page is added only when one was found.
                var txt = string.IsNullOrEmpty(t)
                    ? "pma_username=" + encUser + "&pma_password=" + encPassword
                    : "pma_username=" + encUser + "&pma_password=" + encPassword + "&token=" + t;

                bool ok = false;
                foreach (string indexPage in Extensions.GetIndexPages().ToArray())
                {
                    try
                    {
                        var uri = url.EndsWith("/")
                            ? url + indexPage
                            : url + "/" + indexPage;

                        scraper.Get(uri, txt);
                        ok = true;
                    }
                    catch (Exception)
                    {
                        // Any exception moves on to the next page. The first request that returns
                        // without throwing counts as a login and ends the loop.
                        continue;
                    }

                    break;
                }

                if (!ok)
                    throw new ScraperWebException("Can not login");

                // After login the url passed in is requested again, so the token can be read from
                // the resulting page.
                content = scraper.Get(url, timeout);

                mtchToken = content.Match(@"(?<=var token = ')\w+(?=';)");
                if (!mtchToken.Success)
                {
                    // Falls back to a hidden input named token. If neither source has one,
                    // TokenNotFoundException is thrown.
                    t = content.GetValueOfInputByName("token");
                    if (!string.IsNullOrEmpty(t))
                        return t;

                    throw new TokenNotFoundException();
                }
            }

            return mtchToken.Value;
        }
    }
}
