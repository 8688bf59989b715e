/*
 * Drives a phpMyAdmin 5 server through the Scraper held in a PhpMyAdminToken. It runs SQL through
 * the import route, uploads a dump file, pages through the server's database list and streams an
 * export to a local file. Every method reads the endpoint, page token and scraper (with its
 * session cookies) from the token, so Pma5Handler.DoAuthenticate must have filled it first.
 * GetAuthQuery builds the token/server query that GetDatabases and ExportBackup share, and
 * ExtractDatabaseList turns scraped table rows into names.
 */
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Web;
using NLog;
using Tortevik.NET.DorneDex.Job.PhpMySql.Handlers.Common.Helper;
using Tortevik.NET.DorneDex.Job.PhpMySql.Handlers.Token;
using Tortevik.NET.DorneDex.Job.PhpMySql.Scraping;
using Tortevik.NET.DorneDex.Job.PhpMySql.Scraping.Export;

namespace Tortevik.NET.DorneDex.Job.PhpMySql.Handlers.PMA5.Helpers
{
    internal static class Pma5Helper
    {
        #region internal

        /// <summary>
        /// Sends the URL-encoded script as sql_query to index.php with route=/import,
        /// ajax_request=true and a ";" delimiter (%3B), adding the session token. It returns the
        /// raw response text, which Pma5Handler.ExecuteScript parses as JSON with a success flag
        /// and an error.
        /// </summary>
        internal static string ExecuteScript(PhpMyAdminToken phpMyAdminToken, string script, CancellationToken cancellationToken)
        {
            var logger = Log;
            logger.Debug("{0}. Begin. Script.Length: \"{1}\".", nameof(ExecuteScript), script.Length);
            var responseData = string.Empty;
            var url = HttpWebHelper.ChangePage(phpMyAdminToken.EndPoint, "index.php");
            string postData = $"route=/import&is_js_confirmed=0&pos=0&goto=server_sql.php&message_to_show=Your+SQL+query+has+been+executed+successfully&prev_sql_query=&sql_query={System.Web.HttpUtility.UrlEncode(script)}&bkm_label=&sql_delimiter=%3B&show_query=1&ajax_request=true";
            postData = HttpWebHelper.AppendToken(postData, phpMyAdminToken.Token);
            responseData = phpMyAdminToken.Scraper.Get(url, postData, cancellationToken).ToString();
            logger.Debug("{0}. Return: Result.Length: \"{1}\".", nameof(ExecuteScript), responseData?.Length);
            return responseData;
        }

        /// <summary>
        /// Uploads the file as the "import_file" part with content type application/octet-stream to
        /// index.php?route=/import, and returns the response text for Pma5Handler.UploadZip to
        /// check. Here the token travels as a form field in queryParams rather than being appended
        /// as in ExecuteScript.
        /// </summary>
        internal static string ExecuteUploadBackup(PhpMyAdminToken connectionToken, FileInfo commpressedFile, CancellationToken cancellationToken)
        {
            var logger = Log;
            logger.Debug("{0}. Begin. File: \"{1}\".", nameof(ExecuteUploadBackup), commpressedFile.FullName);
            var queryParams = new NameValueCollection()
            {
                {"token", connectionToken.Token},
                {"import_type", "database"},
                {"charset_of_file", "utf-8"},
                {"allow_interrupt", "yes"},
                {"skip_queries", "0"},
                {"format", "sql"},
                {"csv_terminated", ","},
                {"csv_enclosed", "\""},
                {"csv_escaped", "\\"},
                {"csv_new_line", "auto"},
                {"docsql_table", ""},
                {"ods_empty_rows", "something" },
                {"ods_recognize_percentages", "something" },
                {"ods_recognize_currency", "something" },
                {"sql_compatibility", "NONE" },
                {"sql_no_auto_value_on_zero", "something" },
            };
            // The route is part of the page path here, while GetDatabases and ExportBackup pass it
            // through GetAuthQuery.
            string url = HttpWebHelper.ChangePage(connectionToken.EndPoint, "index.php?route=/import");
            var result = connectionToken.Scraper.HttpUploadFile(url, commpressedFile.FullName, "import_file", "application/octet-stream", queryParams, cancellationToken);
            logger.Debug("{0}. Response text length: \"{1}\".", nameof(ExecuteUploadBackup), result.Length);
            return result;
        }

        #endregion

        #region private

        #region Get methonds
        /// <summary>
        /// Server 1 gets no server parameter. Token "abc" with index 1 gives "token=abc", and with
        /// index 2 and "route=/export" it gives "token=abc&amp;server=2&amp;route=/export". The
        /// token is inserted as given, without URL encoding.
        /// </summary>
        private static string GetAuthQuery(int instanseIndex, string Token, string customParameter = null)
        {
            string authQuery = instanseIndex != 1 ? $"token={Token}&server={instanseIndex}" : $"token={Token}";
            if (!string.IsNullOrEmpty(customParameter))
            {
                authQuery = $"{authQuery}&{customParameter}";
            }
            return authQuery;
        }

        /// <summary>
        /// Each row with at least one cell yields its first non-empty cell, so ["", "db1", "utf8"]
        /// gives "db1". A row of only empty cells yields an empty string, rows with no cells are
        /// skipped, and duplicates are kept.
        /// </summary>
        private static System.Collections.Generic.List<string> ExtractDatabaseList(string[][] dataBasesTable)
        {
            var logger = Log;
            logger.Debug("{0}. Begin.", nameof(ExtractDatabaseList));
            var result = new System.Collections.Generic.List<string>();
            foreach (string[] dbRecs in dataBasesTable)
            {
                // The row is joined only when trace logging is on, so the string is not built
                // otherwise.
                if (logger.IsTraceEnabled)
                {
                    string dbRecStr = string.Join("; ", dbRecs);
                    logger.Trace("{0}. DbRecs: \"{1}\".", nameof(ExtractDatabaseList), dbRecStr);
                }
                if (dbRecs.Length > 0)
                {
                    var objname = dbRecs.FirstOrDefault(x => !string.IsNullOrEmpty(x)) ?? string.Empty;
                    logger.Debug("{0}. ObjectName: \"{1}\".", nameof(ExtractDatabaseList), objname);
                    result.Add(objname);
                }
            }
            logger.Debug("{0}. Return. Result: \"{1}\".", nameof(ExtractDatabaseList), result);
            return result;
        }

        #endregion

        /// <summary>
        /// Reads the databases page, fails with the page's error text when the expected table is
        /// missing, and follows the "&amp;gt;" next-page link in the page selector. The loop ends
        /// once a fetch adds no name not already collected. When there is no next link the URL
        /// stays the same, so the last page is requested once more before that happens.
        /// </summary>
        internal static string[] GetDatabases(PhpMyAdminToken connectionToken, int instanseIndex, CancellationToken cancellationToken)
        {
            var logger = Log;
            logger.Debug("{0}. Begin. EndPoint: \"{1}\".", nameof(GetDatabases), connectionToken.EndPoint);
            var authQuery = GetAuthQuery(instanseIndex, connectionToken.Token, "route=/server/databases");
            var getDatabasesurl = HttpWebHelper.ChangePage(connectionToken.EndPoint, "index.php") + "?" + authQuery;
            var dbItems = new System.Collections.Generic.List<string>();
            do
            {
                var content = connectionToken.Scraper.Get(getDatabasesurl, string.Empty, cancellationToken);
                var dbTable = content.GetTableByAttrVal("class", "table table-striped table-hover w-auto", true);
                // A missing table raises a WebException carrying the text of the page's "error"
                // div, or a fixed message when that div is empty.
                if (dbTable == null)
                {
                    var errDescr = content.GetTagTextByAttrVal("div", "class", "error");
                    if (string.IsNullOrEmpty(errDescr))
                    {
                        errDescr = "Cannot read databases: Unknown error.";
                    }
                    throw new WebException(errDescr);
                }
                var allDbItems = ExtractDatabaseList(dbTable);
                // The filter is deferred, so it is evaluated against dbItems as it stands at Any
                // and Union, both before dbItems is replaced.
                var newDbItems = allDbItems.Where(s => dbItems.All(s1 => s1 != s));

                if (!newDbItems.Any())
                {
                    break;
                }
                // Union also removes duplicates within a page, so a name listed twice on one page
                // is added once.
                dbItems = dbItems.Union(newDbItems).ToList();
                var navigation = content.GetTagContentByAttrVal("div", "class", "pageselector");
                if (navigation != null)
                {
                    var nextPage = navigation.GetUrlByAnchorText("&gt;");
                    if (!string.IsNullOrEmpty(nextPage))
                    {
                        // The link from the page is followed by the same token/server/route query,
                        // so paging keeps the session and server selection.
                        getDatabasesurl = HttpWebHelper.ChangePage(connectionToken.EndPoint, nextPage + "&" + authQuery);
                    }
                }
            }
            while (getDatabasesurl != null);

            var result = dbItems.ToArray();
            logger.Debug("{0}. Return. Result.Length: \"{1}\".", nameof(GetDatabases), result.Length);
            return result;
        }
        
        /// <summary>
        /// Builds the export query with ExportHelper (uncompressed, with the options' charset) and
        /// requests route=/export with the export timeout. It copies the response stream to
        /// exportOption.Path. Any failure, including a missing stream, is logged and rethrown as
        /// InvalidOperationException with the create-dump message and the original as inner
        /// exception.
        /// </summary>
        internal static void ExportBackup(PhpMyAdminToken connectionToken, string dbName, int instanseIndex, ExportOption exportOption, Impl.PhpMyAdminBackupOptions phpMyAdminBackupOptions, CancellationToken cancellationToken)
        {
            var logger = Log;
            logger.Debug("{0}. Begin. DbName: \"{1}\"; ExportOption: \"{2}\"; PhpMyAdminBackupOptions: \"{3}\".", nameof(ExportBackup), dbName, exportOption, phpMyAdminBackupOptions);
            try
            {
                var data = ExportHelper.GetExporQuery(phpMyAdminBackupOptions.CharSet, Compression.None, phpMyAdminBackupOptions, dbName);
                data = HttpWebHelper.AppendToken(data, connectionToken.Token);
                logger.Debug("{0}. QueryString: \"{1}\".", nameof(ExportOption), data);
                var url = HttpWebHelper.ChangePage(connectionToken.EndPoint, "index.php") + "?" + GetAuthQuery(instanseIndex, connectionToken.Token, "route=/export");
                var content = connectionToken.Scraper.GetAsStream(url, data, ExportHelper.GetExportTimeoutSec(), cancellationToken);
                if (content.Stream == null)
                {
                    throw new System.InvalidOperationException(global::Net.Tortevik.DorneDex.Client.Resources.Data.Strings.Dst_PhpMyAdminFailedExportData);
                }
                var info = new FileInfo(exportOption.Path);
                // OpenWrite does not truncate, so without this delete a shorter export would leave
                // old trailing bytes in the file.
                if (info.Exists)
                {
                    info.Delete();
                }
                // 2 * 1024 * 1024 = 2,097,152 bytes are copied per read.
                var buffer = new byte[2 * 1024 * 1024];
                int len;
                using (var fileStream = info.OpenWrite())
                {
                    // Read returns 0 only at the end of the stream, which ends the copy.
                    while ((len = content.Stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        fileStream.Write(buffer, 0, len);
                    }
                }
            }
            catch (System.Exception excp)
            {
                logger.Error(excp, nameof(ExportBackup));
                throw new System.InvalidOperationException(global::Net.Tortevik.DorneDex.Client.Resources.Data.Strings.Dst_PhpMyAdminFailedCreateDump, excp);
            }
            logger.Debug("{0}. Return.", nameof(ExportBackup));
        }

        #endregion
        #region private
        /// <summary>
        /// Each access asks NLog for the class logger, so the methods read it once into a local.
        /// </summary>
        private static NLog.Logger Log => NLog.LogManager.GetCurrentClassLogger();

        #endregion
    }
}
