/*
 * Posts a byte body to a webhook URL over HttpWebRequest and turns every WebException into an
 * InvalidOperationException carrying URL, status and response body. The JSON entry point fixes the
 * content type, the raw one passes the caller's, and a blank one leaves the header unset. A 2xx
 * reply is logged at debug level and returns; callers learn of any failure only by catching.
 */
using System;
using System.Net;

namespace Tortevik.Net.DorneDex.Service.PRINORA.Notification.Chanells
{
    static class WebhookClientHelper
    {
		private static readonly NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();
        internal static void SendJsonWebhook(string webhookUrl, byte[] jsonBytes, int requestTimeoutMs)
        {
            SendWebhook(webhookUrl, jsonBytes, requestTimeoutMs, "application/json");
        }

        internal static void SendRawWebhook(string webhookUrl, byte[] bodyBytes, string contentType, int requestTimeoutMs)
        {
            SendWebhook(webhookUrl, bodyBytes, requestTimeoutMs, contentType);
        }

        private static void SendWebhook(string webhookUrl, byte[] bodyBytes, int requestTimeoutMs, string contentType)
        {
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(webhookUrl);
                request.Method = "POST";
                if (!string.IsNullOrWhiteSpace(contentType))
                {
                    request.ContentType = contentType;
                }
                // A null body posts with length zero and writes nothing, but the request stream is
                // still opened.
                request.ContentLength = bodyBytes != null ? bodyBytes.Length : 0;
                // Applies to getting the request stream and the response; expiry surfaces as a
                // WebException and is wrapped below.
                request.Timeout = requestTimeoutMs;

                using (var stream = request.GetRequestStream())
                {
                    if (bodyBytes != null && bodyBytes.Length > 0)
                    {
                        stream.Write(bodyBytes, 0, bodyBytes.Length);
                    }
                }

                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    int statusCode = (int)response.StatusCode;
                    if (statusCode >= 200 && statusCode < 300)
                    {
                        Log.Debug("{0}. Webhook sent successfully. Url: \"{1}\"; StatusCode: \"{2}\".", nameof(SendWebhook), webhookUrl, statusCode);
                        return;
                    }

                    // Reached for non-2xx replies that GetResponse did not throw on; the body goes
                    // into a WebException that the catch below wraps.
                    string responseBody = ReadResponseStream(response.GetResponseStream());
                    throw new WebException($"Received non-success status code: {statusCode}. Response body: {responseBody}");
                }
            }
            catch (WebException ex)
            {
                string statusLabel = ex.Status.ToString();
                string webhookResponseBody = string.Empty;
                // Error statuses thrown by GetResponse carry a response, so the numeric HTTP code
                // replaces the status name; the exception thrown above has none, so its body text
                // survives only in the inner exception.
                if (ex.Response is HttpWebResponse httpResponse)
                {
                    using (httpResponse)
                    {
                        statusLabel = ((int)httpResponse.StatusCode).ToString();
                        webhookResponseBody = ReadResponseStream(httpResponse.GetResponseStream());
                    }
                }

                throw new InvalidOperationException(
                    "Failed to send webhook. Url: " + webhookUrl + "; Status: " + statusLabel + "; Response body: " + webhookResponseBody,
                    ex);
            }
        }

        /// <summary>
        /// Returns empty for a missing stream or any read error, so building the error message
        /// cannot replace the original failure.
        /// </summary>
        private static string ReadResponseStream(System.IO.Stream stream)
        {
            if (stream == null)
            {
                return string.Empty;
            }

            try
            {
                using (var reader = new System.IO.StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
            catch
            {
                return string.Empty;
            }
        }
    }
}
