using System;
using System.Net;

namespace Tortevik.NET.DorneDex.Job.PhpMySql.Scraping.Exceptions
{
	/// <summary>The phpMyAdmin export reported a fatal error.</summary>
	public class ExportFatalErrorException : Exception
	{
		/// <summary>
		/// Derives from Exception, not WebException, so handlers of web failures do not catch it.
		/// </summary>
		public ExportFatalErrorException() : base("The phpMyAdmin export reported a fatal error.")
		{
		}

		public ExportFatalErrorException(string message) : base(message)
		{
		}

		public ExportFatalErrorException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}
}
