/*
 * Runs an SQL script through phpMyAdmin as a GET request to import.php. The script is URL-encoded
 * into sql_query alongside fixed form values, and the session token is appended. The raw response
 * text is returned as is; nothing here checks it for SQL errors.
 */
using NLog;
using Tortevik.NET.DorneDex.Job.PhpMySql.Handlers.Token;
using Tortevik.NET.DorneDex.Job.PhpMySql.Scraping;
using System.Threading;
using System.Web;

namespace Tortevik.NET.DorneDex.Job.PhpMySql.Handlers.Common.Helper
{
    public static class ScriptExecutorHelper
    {
        private static Logger Log => LogManager.GetCurrentClassLogger();

        public static string ExecuteScript(PhpMyAdminToken phpMyAdminToken, string script, CancellationToken cancellationToken)
        {
            Log.Debug("{0}. Begin. Script.Length: \"{1}\".", nameof(ExecuteScript), script.Length);

            string result = string.Empty;
            string url = HttpWebHelper.ChangePage(phpMyAdminToken.EndPoint, "import.php");
            string query = "is_js_confirmed=0" +
                           "&pos=0" +
                           "&goto=server_sql.php" +
                           "&message_to_show=Your+SQL+query+has+been+executed+successfully" +
                           "&prev_sql_query=" +
                           $"&sql_query={HttpUtility.UrlEncode(script)}" +
                           "&bkm_label=" +
                           "&sql_delimiter=%3B" +
                           "&show_query=1" +
                           "&ajax_request=true";

            query = HttpWebHelper.AppendToken(query, phpMyAdminToken.Token);
            result = phpMyAdminToken.Scraper.Get(url, query, cancellationToken).ToString();

            Log.Debug("{0}. Result.Length: \"{1}\".", nameof(ExecuteScript), result?.Length);
            return result;
        }
    }
}
