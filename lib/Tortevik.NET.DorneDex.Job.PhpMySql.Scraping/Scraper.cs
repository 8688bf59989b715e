using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Tortevik.NET.DorneDex.Job.PhpMySql.Scraping.Exceptions;

namespace Tortevik.NET.DorneDex.Job.PhpMySql.Scraping
{
	/// <summary>
	/// A browser session on the phpMyAdmin pages: keeps the session cookies between requests,
	/// sends HTTP basic credentials when set, and posts form data (GET when no data is given).
	/// </summary>
	public class Scraper
	{
		/// <summary>
		/// One container is shared by every request, so session cookies from one page are sent with
		/// the next.
		/// </summary>
		public CookieContainer Cookies { get; } = new CookieContainer();

		public string BasicUser { get; set; }

		public string BasicPassword { get; set; }

		/// <summary>Timeout in milliseconds of a request with no timeout given.</summary>
		public int DefaultTimeout { get; set; } = 100000;

		public HtmlContent Get(string url, int? timeout) => Get(url, null, timeout);

		public HtmlContent Get(string url, string postData) => Get(url, postData, (int?)null);

		/// <summary>Reads the page (posts <paramref name="postData"/> when not null); timeout in milliseconds.</summary>
		public HtmlContent Get(string url, string postData, int? timeout)
		{
			return Get(url, postData, timeout, CancellationToken.None);
		}

		public HtmlContent Get(string url, CancellationToken cancellationToken) => Get(url, null, null, cancellationToken);

		public HtmlContent Get(string url, string postData, CancellationToken cancellationToken) => Get(url, postData, null, cancellationToken);

		private HtmlContent Get(string url, string postData, int? timeout, CancellationToken cancellationToken)
		{
			using (var response = Send(url, postData, timeout ?? DefaultTimeout, cancellationToken))
			using (var stream = response.GetResponseStream())
			using (var reader = new StreamReader(stream ?? Stream.Null, GetEncoding(response)))
			{
				return new HtmlContent(reader.ReadToEnd());
			}
		}

		/// <summary>Posts and hands back the open answer stream (for large exports); timeout in seconds.</summary>
		public HtmlContent GetAsStream(string url, string postData, int timeoutSec)
		{
			return GetAsStream(url, postData, timeoutSec, CancellationToken.None);
		}

		public HtmlContent GetAsStream(string url, string postData, int timeoutSec, CancellationToken cancellationToken)
		{
			// Zero or negative seconds means no timeout. Checked arithmetic throws
			// OverflowException above 2147483 seconds instead of wrapping to a negative value; 30
			// seconds gives 30000 ms.
			var response = Send(url, postData, timeoutSec <= 0 ? Timeout.Infinite : checked(timeoutSec * 1000), cancellationToken);
			// The response is not disposed here, because its stream is handed on open; closing it
			// is left to whoever holds the stream.
			return new HtmlContent(response.GetResponseStream());
		}

		public string HttpUploadFile(string url, string file, string paramName, string contentType, NameValueCollection fields)
		{
			return HttpUploadFile(url, file, paramName, contentType, fields, CancellationToken.None);
		}

		/// <summary>Posts the fields and the file as multipart/form-data and returns the answer's text.</summary>
		public string HttpUploadFile(string url, string file, string paramName, string contentType, NameValueCollection fields, CancellationToken cancellationToken)
		{
			var boundary = "---------------------------" + DateTime.Now.Ticks.ToString("x");
			var request = CreateRequest(url, Timeout.Infinite);
			request.Method = "POST";
			request.ContentType = "multipart/form-data; boundary=" + boundary;
			// With chunking off and no ContentLength set, HttpWebRequest buffers the whole body,
			// file included, to learn its length before sending.
			request.SendChunked = false;

			// Cancelling aborts the request in flight. The registration ends with the using block,
			// so a later cancel does not touch a finished request.
			using (cancellationToken.Register(request.Abort))
			{
				using (var body = request.GetRequestStream())
				{
					// The CRLF before each boundary also ends the previous part's value, so values
					// are written without a trailing newline.
					var separator = Encoding.ASCII.GetBytes("\r\n--" + boundary + "\r\n");
					if (fields != null)
					{
						// A key with several values is sent once, with its values joined by commas
						// by the NameValueCollection indexer.
						foreach (string key in fields.Keys)
						{
							body.Write(separator, 0, separator.Length);
							var part = Encoding.UTF8.GetBytes($"Content-Disposition: form-data; name=\"{key}\"\r\n\r\n{fields[key]}");
							body.Write(part, 0, part.Length);
						}
					}

					body.Write(separator, 0, separator.Length);
					var header = Encoding.UTF8.GetBytes($"Content-Disposition: form-data; name=\"{paramName}\"; filename=\"{Path.GetFileName(file)}\"\r\nContent-Type: {contentType}\r\n\r\n");
					body.Write(header, 0, header.Length);
					using (var fileStream = File.OpenRead(file))
					{
						fileStream.CopyTo(body);
					}

					// The closing delimiter ends with "--"; without it the multipart body is
					// incomplete.
					var trailer = Encoding.ASCII.GetBytes("\r\n--" + boundary + "--\r\n");
					body.Write(trailer, 0, trailer.Length);
				}

				using (var response = GetResponse(request, cancellationToken))
				using (var reader = new StreamReader(response.GetResponseStream() ?? Stream.Null, GetEncoding(response)))
				{
					return reader.ReadToEnd();
				}
			}
		}

		private HttpWebResponse Send(string url, string postData, int timeout, CancellationToken cancellationToken)
		{
			var request = CreateRequest(url, timeout);
			using (cancellationToken.Register(request.Abort))
			{
				// A null postData leaves the default GET. An empty string still posts, with an
				// empty body.
				if (postData != null)
				{
					var data = Encoding.UTF8.GetBytes(postData);
					request.Method = "POST";
					request.ContentType = "application/x-www-form-urlencoded";
					// The length is the UTF-8 byte count, not the character count: "é" counts as
					// 2.
					request.ContentLength = data.Length;
					using (var body = request.GetRequestStream())
					{
						body.Write(data, 0, data.Length);
					}
				}

				// The caller owns the response and disposes it.
				return GetResponse(request, cancellationToken);
			}
		}

		private HttpWebRequest CreateRequest(string url, int timeout)
		{
			var request = (HttpWebRequest)WebRequest.Create(url);
			request.CookieContainer = Cookies;
			request.Timeout = timeout;
			request.ReadWriteTimeout = timeout;
			request.AllowAutoRedirect = true;
			request.UserAgent = "Mozilla/5.0 (compatible; DorneDex)";
			if (!string.IsNullOrEmpty(BasicUser))
			{
				// Credentials are sent on every request rather than after a 401 challenge. A null
				// password joins as empty, giving "user:".
				request.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(BasicUser + ":" + BasicPassword));
			}

			return request;
		}

		private static HttpWebResponse GetResponse(HttpWebRequest request, CancellationToken cancellationToken)
		{
			try
			{
				return (HttpWebResponse)request.GetResponse();
			}
			catch (WebException ex) when (cancellationToken.IsCancellationRequested)
			{
				throw new OperationCanceledException(ex.Message, ex, cancellationToken);
			}
			catch (WebException ex)
			{
				// GetResponse also throws for HTTP error statuses such as 404 or 500, so those
				// arrive here too.
				throw new ScraperWebException(ex.Message, ex);
			}
		}

		private static Encoding GetEncoding(HttpWebResponse response)
		{
			try
			{
				// Both a missing charset and a name the platform does not know (ArgumentException)
				// fall back to UTF-8.
				return string.IsNullOrEmpty(response.CharacterSet) ? Encoding.UTF8 : Encoding.GetEncoding(response.CharacterSet);
			}
			catch (ArgumentException)
			{
				return Encoding.UTF8;
			}
		}
	}
}
