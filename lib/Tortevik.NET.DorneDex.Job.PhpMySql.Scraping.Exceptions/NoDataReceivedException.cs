using System;
using System.Net;

namespace Tortevik.NET.DorneDex.Job.PhpMySql.Scraping.Exceptions
{
	/// <summary>The phpMyAdmin export answered with no data.</summary>
	public class NoDataReceivedException : Exception
	{
		/// <summary>
		/// Derives from Exception, not WebException, so handlers of web failures do not catch it.
		/// </summary>
		public NoDataReceivedException() : base("The phpMyAdmin export answered with no data.")
		{
		}

		public NoDataReceivedException(string message) : base(message)
		{
		}

		public NoDataReceivedException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}
}
