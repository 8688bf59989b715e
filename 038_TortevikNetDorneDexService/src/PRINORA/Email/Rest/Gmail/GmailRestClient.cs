/*
 * Sends HTML mail through Gmail's REST send endpoint using a bearer access token. Send loops over
 * the recipients and calls SendSingleEmail once for each, so every address gets its own MIME
 * message, its own HTTP POST and its own result, and one failure does not stop the rest.
 * SendSingleEmail builds the text with CreateMimeMessage, wraps it with Base64UrlEncode in a JSON
 * body, and maps the HTTP outcome to Success or FailedRetry. The endpoint is read from the
 * environment on each request. The token is checked only in the constructor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using NLog;
using Net.Tortevik.DorneDex.Tools;

namespace Tortevik.Net.DorneDex.Service.PRINORA.Email.Rest.Gmail
{
    public class GmailRestClient : IEmailClient, IDisposable
    {
        /// <summary>
        /// Set once in the constructor and guaranteed non-null and non-empty there.
        /// </summary>
        private readonly string _accessToken;
        /// <summary>Gmail's API address: the setting DORNEDEX_GMAIL_API_URL (environment), by default Google's.</summary>
        public const string ApiUrlVariable = "DORNEDEX_GMAIL_API_URL";
        private static string GmailApiUrl => (Environment.GetEnvironmentVariable(ApiUrlVariable) ?? "https://gmail.googleapis.com").TrimEnd('/') + "/gmail/v1/users/me/messages/send";
        private static readonly NLog.Logger Log = LogManager.GetCurrentClassLogger();

        public GmailRestClient(string accessToken)
        {
            // Logs only the token's hash code, never the token; a null token logs null.
            Log.Debug("{0}. AccessTokenHash: \"{1}\".", "GmailRestClient", accessToken?.GetHashCode());
            if (string.IsNullOrEmpty(accessToken))
            {
                throw new ArgumentException("Access token cannot be null or empty", "accessToken");
            }
            _accessToken = accessToken;
        }

        /// <summary>
        /// An empty To list yields an empty array without any request.
        /// </summary>
        public SendEmailResult[] Send(EmailContent contentMail)
        {
            Log.Debug("{0}. Begin.", nameof(Send));

            List<SendEmailResult> results = new List<SendEmailResult>();

            foreach (var to in contentMail.To)
            {
                var result = SendSingleEmail(contentMail, to);
                results.Add(result);
            }

            Log.Debug("{0}. Return.", nameof(Send));
            return results.ToArray();
        }

        /// <summary>
        /// The outer catch covers building the MIME text, serializing and writing the request body;
        /// the inner WebException catch covers the response, so every path assigns result exactly
        /// once.
        /// </summary>
        private SendEmailResult SendSingleEmail(EmailContent contentMail, string address)
        {
            SendEmailResult result;
            try
            {
                var emailRequest = new
                                   {
                                       raw = Base64UrlEncode(CreateMimeMessage(contentMail, address))
                                   };

                // The anonymous object serializes to a JSON object with the single field raw.
                string jsonPayload = JsonConvert.SerializeObject(emailRequest);
                byte[] dataBytes = Encoding.UTF8.GetBytes(jsonPayload);

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(GmailApiUrl);
                request.Method = "POST";
                request.ContentType = "application/json";
                // Set from the UTF-8 byte count, which must equal the bytes written below.
                request.ContentLength = dataBytes.Length;
                request.Headers.Add("Authorization", $"Bearer {_accessToken}");

                // The request stream is closed before GetResponse is called.
                using (Stream requestStream = request.GetRequestStream())
                {
                    requestStream.Write(dataBytes, 0, dataBytes.Length);
                }

                try
                {
                    using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                    {
                        using (Stream responseStream = response.GetResponseStream())
                        {
                            // The response body is only logged, never parsed.
                            if (responseStream != null)
                            {
                                using (StreamReader reader = new StreamReader(responseStream))
                                {
                                    string responseText = reader.ReadToEnd();
                                    Log.Debug("{0}. Gmail API response: \"{1}\".", nameof(SendSingleEmail), responseText);
                                }
                            }

                            // Only 200 OK counts as success; other statuses that reach here
                            // without an exception become FailedRetry.
                            if (response.StatusCode == HttpStatusCode.OK)
                            {
                                Log.Debug("{0}. Email sent successfully. Address: \"{1}\".", nameof(SendSingleEmail), address);
                                result = new SendEmailResult
                                         {
                                             Address = address,
                                             EmailResultType = EmailResultType.Success,
                                             ErrorMessage = string.Empty
                                         };
                            }
                            else
                            {
                                var errorMessage = $"Gmail API error: {response.StatusCode} - {response.StatusDescription}";
                                Log.Error("{0}. Failed to send email. Address: \"{1}\"; Error: \"{2}\".", nameof(SendSingleEmail), address, errorMessage);
                                result = new SendEmailResult
                                         {
                                             Address = address,
                                             EmailResultType = EmailResultType.FailedRetry,
                                             ErrorMessage = errorMessage
                                         };
                            }
                        }
                    }
                }
                catch (WebException webEx)
                {
                    // Without a response, such as on a timeout, only the WebException status is
                    // reported.
                    string errorMessage = $"Gmail API error: {webEx.Status}";
                    if (webEx.Response != null)
                    {
                        using (var stream = webEx.Response.GetResponseStream())
                        {
                            if (stream != null)
                            {
                                using (var reader = new StreamReader(stream))
                                {
                                    // The error body is cut to 1024 characters with the Tail mode
                                    // of TruncateString to keep log entries and results bounded.
                                    string errorResponse = reader.ReadToEnd().TruncateString(1024, StringTools.StringTruncateMode.Tail);
                                    errorMessage = $"Gmail API error: {((HttpWebResponse)webEx.Response).StatusCode} - {errorResponse}";
                                }
                            }
                        }
                    }
                    Log.Error("{0}. Failed to send email. Address: \"{1}\"; Error: \"{2}\".", nameof(SendSingleEmail), address, errorMessage);
                    result = new SendEmailResult
                             {
                                 Address = address,
                                 EmailResultType = EmailResultType.FailedRetry,
                                 ErrorMessage = errorMessage
                             };
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "{0}. Failed to send email. Address: \"{1}\".", nameof(SendSingleEmail), address);
                result = new SendEmailResult
                         {
                             Address = address,
                             EmailResultType = EmailResultType.FailedRetry,
                             ErrorMessage = ex.GetFullMessage()
                         };
            }

            return result;
        }

        /// <summary>
        /// Builds the message headers for one recipient with a fixed From, then a blank line, then
        /// the HTML body; a null subject or body becomes empty.
        /// </summary>
        private string CreateMimeMessage(EmailContent contentMail, string toAddress)
        {
            var mimeBuilder = new StringBuilder();

            mimeBuilder.AppendLine("MIME-Version: 1.0");
            mimeBuilder.AppendLine($"From: SQL Backup <noreply@sender.example>");
            mimeBuilder.AppendLine($"To: {toAddress}");
            var subject = contentMail.Subject ?? string.Empty;
            // The UTF-8 byte count equals the length only for pure ASCII. "Résumé" has 6
            // characters but 8 bytes, so it is sent as a base64 encoded word instead of raw text.
            if (Encoding.UTF8.GetByteCount(subject) != subject.Length)
            {
                subject = $"=?utf-8?B?{Convert.ToBase64String(Encoding.UTF8.GetBytes(subject))}?=";
            }
            mimeBuilder.AppendLine($"Subject: {subject}");
            mimeBuilder.AppendLine("Content-Type: text/html; charset=utf-8");
            mimeBuilder.AppendLine("Content-Transfer-Encoding: 7bit");
            // The empty line ends the headers; everything after it is the body.
            mimeBuilder.AppendLine();
            mimeBuilder.AppendLine(contentMail.Body ?? string.Empty);

            return mimeBuilder.ToString();
        }

        /// <summary>
        /// Converts standard base64 to the URL-safe form: "+" becomes "-", "/" becomes "_" and
        /// trailing "=" padding is dropped, so "ab+/==" becomes "ab-_".
        /// </summary>
        private static string Base64UrlEncode(string input)
        {
            var bytes = Encoding.UTF8.GetBytes(input);
            var base64 = Convert.ToBase64String(bytes);
            return base64.Replace("+", "-").Replace("/", "_").TrimEnd('=');
        }

        public void Dispose()
        {
        }
    }
}
