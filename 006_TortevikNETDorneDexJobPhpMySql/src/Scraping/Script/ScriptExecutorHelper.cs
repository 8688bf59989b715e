/*
 * Runs SQL on a phpMyAdmin server through its import page and reads back success or error text. It
 * also reads the server's upload size limit and restores a database by uploading a dump file.
 * Every request goes through a PhpMyAdminToken: its EndPoint is rewritten by Tools.ChangePage, and
 * its Token is sent as the token field. ExecuteScript runs its request on a task and judges the
 * answer by fixed HTML markers or by a JSON success field, turning error markup into plain text
 * with ExtractInnerXml. A cancellation callback and a fault continuation can overwrite the shared
 * result and output, which are read after the wait.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Xml;
using HtmlAgilityPack;
using Newtonsoft.Json;
using NLog;
using Tortevik.NET.DorneDex.Job.PhpMySql.Impl;
using Tortevik.NET.DorneDex.Job.PhpMySql.Scraping.Token;

namespace Tortevik.NET.DorneDex.Job.PhpMySql.Scraping.Script
{
    public static class ScriptExecutorHelper
    {
        private static Logger Log => LogManager.GetCurrentClassLogger();

        public static void ExecuteScript(PhpMyAdminToken token, string script, CancellationToken cancellationToken)
        {
            // Passes a fixed 60000 and turns a false result into an InvalidOperationException that
            // carries the extracted message.
            if (!ExecuteScript(token, script, 60000, out var outputMessage, cancellationToken))
                throw new InvalidOperationException(outputMessage);
        }

        public static bool ExecuteScript(PhpMyAdminConnectionInfo phpMyAdminConnectionInfo, string script, int timeout, out string output, CancellationToken cancellationToken)
        {
            // Building the token logs in, so this overload costs one extra login on each call.
            var token = new PhpMyAdminToken(phpMyAdminConnectionInfo);
            return ExecuteScript(token, script, timeout, out output, cancellationToken);
        }

        /// <summary>
        /// Sends the file's whole text as sql_query for the given database in a single request.
        /// Only the three plain markers are checked here, not the backslash-escaped forms that
        /// ExecuteScript also accepts. Disposing the reader also closes the response stream.
        /// </summary>
        public static bool Import(PhpMyAdminToken phpMyAdminToken, string dbName, string pathOfFile)
        {
            var url = Tools.ChangePage(phpMyAdminToken.EndPoint, "import.php");
            var res = phpMyAdminToken.Scraper.GetAsStream(url, "token=" + phpMyAdminToken.Token + "&db=" + HttpUtility.UrlEncode(dbName)
                                                               + "&sql_query=" + HttpUtility.UrlEncode(File.ReadAllText(pathOfFile)), 100);

            // Success is detected by the same markers as ExecuteScript's HTML answer.
            using (var reader = new StreamReader(res.Stream))
            {
                var text = reader.ReadToEnd();
                return text.Contains("id=\"result_query\"") || text.Contains("<div id=\"sqlqueryresults\">") || text.Contains("<div class=\"success\">");
            }
        }

        public static bool ExecuteScript(PhpMyAdminToken phpMyAdminToken, string script, int timeout, out string outMessage, CancellationToken cancellationToken)
        {
            Log.Trace("{0}. Timeout: {1}. Script: {2}.", nameof(ExecuteScript), timeout, script);

            // Set from inside the task so the cancellation callback can reach the thread that is
            // running the request.
            Thread taskThread = null;
            var result = false;
            var output = string.Empty;

            // result and output are shared by the task, the fault continuation and the
            // cancellation callback, and are read only after the wait below.
            var task = Task.Factory.StartNew(() =>
            {
                taskThread = Thread.CurrentThread;
                var log = Log;
                log.Debug(nameof(ExecuteScript));

                result = false;

                var url = Tools.ChangePage(phpMyAdminToken.EndPoint, "import.php");
                // sql_delimiter is an encoded semicolon. Because ajax_request=true is sent, the
                // answer is checked below both for HTML markers and as JSON.
                var res = phpMyAdminToken.Scraper.Get(url,
                    "is_js_confirmed=0" +
                    "&token=" + phpMyAdminToken.Token +
                    "&pos=0" +
                    "&goto=server_sql.php" +
                    "&message_to_show=Your+SQL+query+has+been+executed+successfully" +
                    "&prev_sql_query=" +
                    "&sql_query=" + HttpUtility.UrlEncode(script) +
                    "&bkm_label=" +
                    "&sql_delimiter=%3B" +
                    "&show_query=1" +
                    "&ajax_request=true").ToString();

                // Each marker is checked in two forms: with backslash-escaped quotes, as it
                // appears when the markup sits inside a JSON string, and in plain form.
                if (res.Contains("id=\\\"result_query\\\"") || res.Contains("id=\"result_query\"")
                                                           || res.Contains("<div id=\\\"sqlqueryresults\\\">") || res.Contains("<div id=\"sqlqueryresults\">")
                                                           || res.Contains("<div class=\\\"success\\\">") || res.Contains("<div class=\"success\">"))
                {
                    result = true;
                    output = string.Empty;
                }
                else
                {
                    // Otherwise the answer is read as JSON. Its error field may hold markup, so it
                    // is wrapped in a dev root to load as one XML document, and the leaf texts are
                    // joined. Success then comes from the JSON success field.
                    var document = new XmlDocument();
                    try
                    {
                        var response = JsonConvert.DeserializeObject<ExecuteScriptResponse>(res);
                        document.LoadXml(string.Concat("<dev>", response.Error, "</dev>"));
                        output = ExtractInnerXml(document.ChildNodes);

                        result = response.Success;
                    }
                    catch (Exception e)
                    {
                        // This path is taken when the answer is not JSON, when the error text is
                        // not well-formed XML, or when deserializing yields null. The raw answer
                        // is flattened instead and result stays false. If the raw answer also
                        // fails to load, that exception faults the task.
                        document.LoadXml(string.Concat("<dev>", res, "</dev>"));
                        log.Error(e, nameof(ExecuteScript));
                        output = ExtractInnerXml(document.ChildNodes);
                    }
                }

                Log.Trace("{0}. Return: {1}. Output text: {2}", nameof(ExecuteScript), result, output);
            }, cancellationToken);

            task.ContinueWith(prevTask =>
            {
                // Runs only for a faulted task; it logs the fault and records the outcome as false
                // with the text "Cancelled".
                if (prevTask.Exception != null)
                {
                    Log.Error(prevTask.Exception, nameof(ExecuteScript));
                    result = false;
                    output = "Cancelled";
                }
            }, TaskContinuationOptions.OnlyOnFaulted);

            var registration = cancellationToken.Register(() =>
            {
                // A finished task keeps its outcome. Otherwise the recorded thread is aborted, and
                // the outcome is forced to false with "Cancelled". The null check covers a task
                // that has not started yet and so has not set taskThread.
                if (task.IsCompleted)
                    return;
                taskThread?.Abort();

                result = false;
                output = "Cancelled";
            });

            // Wait throws AggregateException when the task faulted and OperationCanceledException
            // when the token is cancelled, so in those cases the method ends with that exception
            // and returns no value. Disposing the registration stops later cancellations of the
            // token from running the callback.
            using (registration)
                task.Wait(cancellationToken);

            Log.Debug("{0}. Result: {1}. Output: {2}.", nameof(ExecuteScript), result, output);
            outMessage = output;

            return result;
        }

        /// <summary>
        /// Reads the value attribute of the second input under the element with id upload_form. If
        /// that node is missing, its value is not a whole number, or parsing throws, long.MaxValue
        /// is returned, so any size compares as within the limit. The page request itself sits
        /// outside the try, so its failures propagate.
        /// </summary>
        public static long GetUploadLimit(PhpMyAdminToken token, CancellationToken cancellationToken)
        {
            Log.Debug(nameof(GetUploadLimit));

            long result;
            var url = Tools.ChangePage(token.EndPoint, "server_import.php");
            var res = token.Scraper.Get(url, "is_js_confirmed=0" +
                                             "&token=" + token.Token).ToString();

            try
            {
                var hDoc = new HtmlDocument();
                hDoc.LoadHtml(res);
                var attributeValue = hDoc.DocumentNode.SelectSingleNode("//*[@id=\"upload_form\"]/input[2]")?.Attributes["value"];
                if (attributeValue != null && long.TryParse(attributeValue.Value, out var maxVal))
                {
                    result = maxVal;
                    Log.Trace("{0}. Read max file size. Value: \"{1}\"", nameof(GetUploadLimit), result);
                }
                else
                {
                    result = Int64.MaxValue;
                    Log.Trace("{0}. Set maximum Int64 value. Value: \"{1}\"", nameof(GetUploadLimit), result);
                }
            }
            catch (Exception e)
            {
                Log.Error(e, $"{nameof(GetUploadLimit)}. Set maximum Int64 value");
                result = Int64.MaxValue;
            }

            Log.Debug("{0}. Return: \"{1}\"", nameof(GetUploadLimit), result);

            return result;
        }

        private static string ExtractInnerXml(XmlNodeList xmlNodeList)
        {
            var result = string.Empty;

            foreach (XmlNode node in xmlNodeList)
            {
                if (node.ChildNodes.Count > 0)
                {
                    result += ExtractInnerXml(node.ChildNodes);
                }
                else
                {
                    result += node.Value + " ";
                }
            }

            return result;
        }

        /// <summary>
        /// Uploads the file as the import_file field of a multipart post to import.php, then fails
        /// if the returned HTML holds error text.
        /// </summary>
        public static void RestoreDatabase(PhpMyAdminToken connectionToken, FileInfo commpressedFile, CancellationToken cancellationToke)
        {
            Log.Debug("{0}. File: {1}.", nameof(RestoreDatabase), commpressedFile.FullName);

            // Only the token comes from the connection; every other field is a fixed value.
            var dict = new NameValueCollection
            {
                {"token", connectionToken.Token},
                {"import_type", "database"},
                {"charset_of_file", "utf-8"},
                {"allow_interrupt", "yes" },
                {"skip_queries", "0" },
                {"format", "sql" },
                {"csv_terminated",","},
                {"csv_enclosed",@"""" },
                {"csv_escaped", @"\" },
                {"csv_new_line", "auto" },
                {"docsql_table", "" },
                {"ods_empty_rows", "something"},
                {"ods_recognize_percentages", "something"},
                {"ods_recognize_currency", "something"},
                {"sql_compatibility", "NONE" },
                {"sql_no_auto_value_on_zero", "something"}
            };
            string page = Tools.ChangePage(connectionToken.EndPoint, "import.php");

            var result = connectionToken.Scraper.HttpUploadFile(page, commpressedFile.FullName, "import_file", "application/octet-stream", dict, cancellationToke);

            Log.Trace("{0}. Response text length: {1}", nameof(RestoreDatabase), result.Length);

            var doc = new HtmlDocument();
            doc.LoadHtml(result);

            var nodeWithError = doc.DocumentNode.SelectNodes("//div[@class=\"error\"]");

            // Joins the inner text of each error div with line breaks, dropping any that contains
            // "Javascript" (case-sensitive). With no error divs the text is empty and the restore
            // counts as successful.
            string errorText = string.Join(Environment.NewLine, (nodeWithError ?? Enumerable.Empty<HtmlNode>())
                .Select(node => node.InnerText)
                .Where(s => !s.Contains("Javascript")));
            
            if (!string.IsNullOrWhiteSpace(errorText))
            {
                // The failing SQL is read from a fixed position: the first text node of the code
                // element in the second body div. When that path is absent, only the error text is
                // thrown.
                var sqlText = doc.DocumentNode.SelectSingleNode("/html/body/div[2]/code/text()[1]");
                var text = errorText + Environment.NewLine + sqlText?.InnerText;
                Log.Error("{0}. ParsedErrorText: {1}", nameof(RestoreDatabase), text);

                throw new Exception(text);
            }

            Log.Trace("{0}. Return. ", nameof(RestoreDatabase));
        }
    }
}
