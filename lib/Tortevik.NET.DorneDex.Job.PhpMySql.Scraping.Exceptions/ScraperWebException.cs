using System;
using System.Net;

namespace Tortevik.NET.DorneDex.Job.PhpMySql.Scraping.Exceptions
{
	/// <summary>A request to the phpMyAdmin pages failed.</summary>
	public class ScraperWebException : WebException
	{
		/// <summary>
		/// Derives from WebException, so existing catch (WebException) handlers also take it.
		/// </summary>
		public ScraperWebException() : base("A request to the phpMyAdmin pages failed.")
		{
		}

		public ScraperWebException(string message) : base(message)
		{
		}

		public ScraperWebException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}
}
