/*
 * Helpers for scraping a phpMyAdmin panel over HttpWebRequest. They find the server instance index
 * in the server selector, pull the session token from page text, build query strings, normalise
 * the panel base URL and swap the page it points at. They also copy Set-Cookie headers into cookie
 * stores. The methods keep no state and work only on the strings, requests and responses passed
 * in.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml.Linq;

using NLog;

using Tortevik.NET.DorneDex.Job.PhpMySql.Scraping;

namespace Tortevik.NET.DorneDex.Job.PhpMySql.Handlers.Common.Helper
{
	internal static class HttpWebHelper
	{

		#region static
		private static Logger Log => LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Returns the value of the server option whose text equals mySqlInstanceName. An empty
		/// name, an unknown name or a non-numeric value gives 1.
		/// </summary>
		internal static int GetInstanseIndex(HtmlContent contentPage, string mySqlInstanceName)
		{
			var log = Log;
			log.Debug("{0}. MySqlInstanceName: \"{1}\"", nameof(GetInstanseIndex), mySqlInstanceName);
			int result;
			try
			{
				if (string.IsNullOrEmpty(mySqlInstanceName))
				{
					result = 1;
				}
				else
				{
					Dictionary<string, string> instanseNameIndexMap = ExtractInstanceIndex(contentPage);
					result = instanseNameIndexMap.ContainsKey(mySqlInstanceName) && int.TryParse(instanseNameIndexMap[mySqlInstanceName], out var i) ? i : 1;
				}
			}
			catch (Exception ex)
			{
				// ExtractInstanceIndex throws on malformed markup, on duplicate option texts or on
				// an option without a value. Each of these falls back to the first instance.
				result = 1;
				log.Debug(ex, nameof(mySqlInstanceName));
			}
			log.Debug("{0}. Return. Result: \"{1}\"", nameof(GetInstanseIndex), result);
			return result;
		}

		/// <summary>
		/// Maps each option's text to its value attribute, taken from the first select whose id is
		/// "select_server". For example, &lt;option value="2"&gt;db2&lt;/option&gt; gives db2 →
		/// "2". The result is an empty map when no such select exists, and the matched block must
		/// be well-formed XML for XDocument.Parse.
		/// </summary>
		internal static Dictionary<string, string> ExtractInstanceIndex(HtmlContent contentPage)
		{
			var dic = new Dictionary<string, string>();
			const string regex = "<select[^>]*\\s+id=\"select_server\"[^>]*>.+?<\\/select>";
			var match = Regex.Match(contentPage.ToString(), regex, RegexOptions.IgnoreCase | RegexOptions.Singleline);
			if (match.Success)
			{
				var doc = XDocument.Parse(match.Value);
				var elements = doc.Root.Elements();
				foreach (var xElement in elements)
				{
					// Dictionary.Add throws on a repeated option text, and a missing value
					// attribute throws NullReferenceException. GetInstanseIndex catches both.
					dic.Add(xElement.Value, xElement.Attribute("value").Value);
				}
			}

			return dic;
		}

		/// <summary>
		/// Tries three patterns from most to least specific and returns the first non-blank match,
		/// or an empty string if none matches. First is a token input's value, where name must come
		/// before value in the tag. Next is 32 hex characters after "token=", and last is any run
		/// of 32 hex characters in the page.
		/// </summary>
		internal static string ExtractToken(string contentPage)
		{
			var regexes = new[]
			{
				"(?<=<input[^>]*?name=\"token\"[^>]*?value=\")[^\"]+?(?=\"[^>]*?>)",
				"(?<=token=)[0-9a-f]{32}",
				"[0-9a-f]{32}"
			};

			var sValue = string.Empty;
			foreach (var r in regexes)
			{
				var m = Regex.Match(contentPage, r, RegexOptions.IgnoreCase | RegexOptions.Singleline);
				if (string.IsNullOrWhiteSpace(m.Value))
				{
					continue;
				}

				sValue = m.Value;
				break;
			}

			return sValue;
		}

		internal static string AppendToken(this string s, string paramValue)
		{
			return AppendParam(s, "token", paramValue);
		}

		/// <summary>
		/// Adds "&amp;" only when s already has content, then the trimmed, URL-encoded value. With
		/// name "token" and value " a b ", "" gives "token=a+b" and "x=1" gives
		/// "x=1&amp;token=a+b". A null paramValue throws on Trim.
		/// </summary>
		internal static string AppendParam(this string s, string paramName, string paramValue)
		{
			if (!string.IsNullOrWhiteSpace(s))
			{
				s += "&";
			}
			return s + paramName + "=" + HttpUtility.UrlEncode(paramValue.Trim());
		}

		internal static string FixUrl(string url)
		{			
			var log = Log;
			log.Debug("{0}. Url: \"{1}\"", nameof(FixUrl), url);
			if (string.IsNullOrEmpty(url)) return url;
			var localCulture = CultureInfo.InvariantCulture;
			url = url.Trim();
			foreach (var indexPage in Scraping.Extensions.GetIndexPages())
			{
				var sFind = "/" + indexPage;
				if (url.EndsWith(sFind, StringComparison.InvariantCultureIgnoreCase))
				{
					var cut = url.LastIndexOf(sFind, StringComparison.InvariantCultureIgnoreCase);
					url = url.Remove(cut);
					break;
				}
			}

			if (url.IndexOf("/phpMyAdmin/", StringComparison.OrdinalIgnoreCase) >= 0 && !url.EndsWith("/phpMyAdmin/", true, localCulture))
			{
				var a = url.IndexOf("/phpMyAdmin/", StringComparison.OrdinalIgnoreCase) + "/phpMyAdmin/".Length;
				if (a < url.Length)
					url = url.Remove(a);
			}

			if (!url.EndsWith("/phpMyAdmin/", true, localCulture))
			{
				// An ending of "phpmyadmin" in any case only needs the slash, and the original
				// casing is kept.
				if (url.EndsWith("/phpMyAdmin", true, localCulture) || url.EndsWith("phpMyAdmin", true, localCulture))
				{
					url += "/";
				}
				else if (url.EndsWith("/", true, localCulture))
				{
					url += "phpMyAdmin/";
				}
				else
				{
					url += "/phpMyAdmin/";
				}
			}
			log.Debug("{0}. Return: \"{1}\"", nameof(FixUrl), url);
			return url;
		}
		
		internal static string ChangePage(string url, string page)
		{
			var log = Log;
			log.Debug("{0}. Url: \"{1}\" Page: \"{2}\"", nameof(ChangePage), url, page);

			var parts = url.Split(new []{'?'}, StringSplitOptions.RemoveEmptyEntries);
			var newBase = parts.Length > 0 ? parts[0] : url;

			if (newBase.EndsWith("/"))
			{
				url = newBase + page;
			}
			else if (newBase.EndsWith(".php", StringComparison.OrdinalIgnoreCase))
			{
				var index = newBase.LastIndexOf("/", StringComparison.Ordinal);
				if (index > 0)
				{
					url = newBase.Remove(index + 1) + page;
				}
				else
				{
					url = newBase + "/" + page;
				}
			}
			else
			{
				url = newBase + "/" + page;
			}

			if (parts.Length > 1)
			{
				url = url + "?" + parts[1];
			}

			log.Debug("{0}. Return: \"{1}\"", nameof(ChangePage), url);
			return url;
		}

		/// <summary>
		/// Adds each Set-Cookie entry only to response.Cookies, using path "/" and the request host
		/// without its port. It matches the key "Set-Cookie" case-sensitively and splits the header
		/// on every comma. An entry becomes a cookie only if it has name=value followed by ';'.
		/// </summary>
		internal static void FixCookies_old(HttpWebRequest request, HttpWebResponse response)
		{
			var log = Log;
			log.Debug("FixCookies_old");
			for (var i = 0; i < response.Headers.Count; i++)
			{
				if (response.Headers.GetKey(i) != "Set-Cookie")
				{
					continue;
				}

				var setCookieHeaders = response.Headers.Get(i).Split(new[] {','});

				foreach (var singleCookie in setCookieHeaders)
				{
					var result = Regex.Match(singleCookie, "(.+?)=(.+?);");

					if (result.Captures.Count == 0)
					{
						continue;
					}

					try
					{
						var cookieName = result.Groups[1].ToString();
						var cookieValue = result.Groups[2].ToString();
						var cookieHost = request.Host.Split(new[] {':'})[0];
						log.Debug("{0}. Apply cookie. Name: \"{1}\", Domain: \"{2}\"", nameof(FixCookies_old), cookieName, cookieHost);
						response.Cookies.Add(new Cookie(cookieName, cookieValue, "/", cookieHost));
					}
					catch (Exception ex)
					{
						log.Trace(ex, "{0}. SingleCookie failed.", nameof(FixCookies_old));
					}
				}
			}
			log.Debug("{0}. Return", nameof(FixCookies_old));
		}

		/// <summary>
		/// Parses each Set-Cookie header, matching the key case-insensitively. Every cookie goes
		/// into both response.Cookies and request.CookieContainer, so later requests that share the
		/// container send it back.
		/// </summary>
		internal static void FixCookies(HttpWebRequest request, HttpWebResponse response)
		{
			var log = Log;
			log.Debug("{0}. Begin.", nameof(FixCookies));
			var cookieHost = request.Host.Split(new[] { ':' })[0];
			for (var i = 0; i < response.Headers.Count; i++)
			{
				var key = response.Headers.GetKey(i);
				if (!string.Equals(key, "Set-Cookie", StringComparison.InvariantCultureIgnoreCase))
				{
					continue;
				}

				var val = response.Headers.Get(i);
				log.Trace("{0}. {1}.", nameof(FixCookies), key);
				if (string.IsNullOrWhiteSpace(val))
				{
					continue;
				}

				// Combined headers are split only at a comma that is followed by a cookie name and
				// '='. A comma inside an Expires date such as "Wed, 21 Oct" therefore does not
				// split a cookie. Entries that HttpCookie.TryParse rejects are dropped.
				foreach (var c in Regex
					.Split(val, ",\\s*(?=[a-z0-9!#$%&'*+-.^_`|~]+\\=)", RegexOptions.IgnoreCase)
					.Where(p => !string.IsNullOrWhiteSpace(p))
					.Select(p =>
					{
						if (!HttpCookie.TryParse(p, out var res))
						{
							return null;
						}

						return res;
					})
					.Where(p => p != null)
					.ToArray())
				{
					try
					{
						// A cookie without its own Domain is scoped to the request host without
						// its port.
						var cookie = new Cookie
						{
							Name = c.Name,
							Value = c.Value,
							Path = c.Path,
							Domain = string.IsNullOrWhiteSpace(c.Domain) ? cookieHost : c.Domain,
							Expires = c.Expires,
							HttpOnly = c.HttpOnly,
							Secure = c.Secure
						};

						response.Cookies.Add(cookie);
						request.CookieContainer.Add(cookie);
						log.Trace("{0}. Added: \"{1}\".", nameof(FixCookies), cookie.Name);
					}
					catch (Exception ex)
					{
						// A cookie that fails to add is logged and skipped while the rest proceed.
						// One added to response.Cookies before the container throws stays there.
						log.Error(ex, nameof(FixCookies));
					}
				}
			}
			log.Debug("{0}. Return.", nameof(FixCookies));
		}
		#endregion
	}
}
