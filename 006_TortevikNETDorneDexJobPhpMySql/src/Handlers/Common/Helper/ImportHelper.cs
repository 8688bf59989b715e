/*
 * Talks to a phpMyAdmin instance through a PhpMyAdminToken. The token's EndPoint locates the
 * pages, its Token string authorizes the requests and its Scraper performs the HTTP calls.
 * GetUploadLimit fetches server_import.php and reads the size value from the upload form. When
 * that value can't be read it falls back to long.MaxValue, so an unreadable limit compares as
 * larger than any file length. ExecuteUploadBackup posts a local file to import.php as a multipart
 * upload with fixed SQL-import form fields and returns the response text unparsed.
 */
using HtmlAgilityPack;
using NLog;
using Tortevik.NET.DorneDex.Job.PhpMySql.Handlers.Token;
using Tortevik.NET.DorneDex.Job.PhpMySql.Scraping;
using System;
using System.Collections.Specialized;
using System.IO;
using System.Threading;

namespace Tortevik.NET.DorneDex.Job.PhpMySql.Handlers.Common.Helper
{
    internal static class ImportHelper
    {
        /// <summary>
        /// This is an expression-bodied property, so GetCurrentClassLogger is called on every
        /// access rather than cached in a field.
        /// </summary>
        private static Logger Log => LogManager.GetCurrentClassLogger();

        public static long GetUploadLimit(PhpMyAdminToken token, CancellationToken cancellationToken)
        {
            Log.Debug("{0}. Begin. Token: \"{1}\".", nameof(GetUploadLimit), token);
            long result;

            string url = HttpWebHelper.ChangePage(token.EndPoint, "server_import.php");
            string query = HttpWebHelper.AppendToken("is_js_confirmed=0", token.Token);
            // The request sits outside the try block, so failures while fetching the page
            // propagate to the caller; only parsing problems fall back to long.MaxValue below.
            string page = token.Scraper.Get(url, query, cancellationToken).ToString();

            try
            {
                HtmlDocument htmlDoc = new HtmlDocument();
                htmlDoc.LoadHtml(page);

                // Takes the value attribute of the second input element directly under the node
                // with id upload_form; the null-conditional operators turn a missing node or
                // attribute list into null instead of an exception.
                HtmlAttribute valueAtrribute = htmlDoc.DocumentNode.SelectSingleNode("//*[@id=\"upload_form\"]/input[2]")?.Attributes?["value"];
                Log.Debug("{0}. ValueAtrribute: \"{1}\"", nameof(GetUploadLimit), valueAtrribute?.Value);

                // A value of "2097152" yields 2097152, while a missing attribute or a non-numeric
                // value such as "2M" yields long.MaxValue.
                if (valueAtrribute != null && long.TryParse(valueAtrribute.Value, out long value))
                {
                    result = value;
                    Log.Debug("{0}. Read max file size. Value: \"{1}\".", nameof(GetUploadLimit), result);
                }
                else
                {
                    result = long.MaxValue;
                    Log.Debug("{0}. Set maximum Int64 value. Value: \"{1}\".", nameof(GetUploadLimit), result);
                }

            }
            catch (Exception ex)
            {
                Log.Error(ex, "{0}. Caugth an exception. Use maximum Int64 value.", nameof(GetUploadLimit));
                result = long.MaxValue;
            }

            Log.Debug("{0}. Return: \"{1}\".", nameof(GetUploadLimit), result);

            return result;
        }

        /// <summary>
        /// Sends the file under the multipart field name import_file with content type
        /// application/octet-stream. Here the token travels as a form field, whereas GetUploadLimit
        /// puts it in the query string. Whether the import succeeded is not checked; the caller
        /// receives the raw response text.
        /// </summary>
        internal static string ExecuteUploadBackup(PhpMyAdminToken connectionToken, FileInfo commpressedFile, CancellationToken cancellationToken)
        {
            Log.Debug("{0}. Begin. File: \"{1}\".", nameof(ExecuteUploadBackup), commpressedFile.FullName);

            NameValueCollection fields =
                new NameValueCollection
                {
                    { "token", connectionToken.Token },
                    { "import_type", "database" },
                    { "charset_of_file", "utf-8" },
                    { "allow_interrupt", "yes" },
                    { "skip_queries", "0" },
                    { "format", "sql" },
                    { "csv_terminated", ","},
                    { "csv_enclosed", "\"" },
                    { "csv_escaped", "\\" },
                    { "csv_new_line", "auto" },
                    { "docsql_table", string.Empty },
                    { "ods_empty_rows", "something" },
                    { "ods_recognize_percentages", "something" },
                    { "ods_recognize_currency", "something" },
                    { "sql_compatibility", "NONE" },
                    { "sql_no_auto_value_on_zero", "something" }
                };

            string uploadResult =
                connectionToken.Scraper.HttpUploadFile(
                    HttpWebHelper.ChangePage(connectionToken.EndPoint, "import.php"),
                    commpressedFile.FullName,
                    "import_file",
                    "application/octet-stream",
                    fields,
                    cancellationToken);

            // Only the length of the response is logged, not its body.
            Log.Debug("{0}. Response text length: \"{1}\".", nameof(ExecuteUploadBackup), uploadResult.Length);

            return uploadResult;
        }
    }
}
