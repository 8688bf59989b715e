using System;
using System.Net;

namespace Tortevik.NET.DorneDex.Job.PhpMySql.Scraping.Exceptions
{
	/// <summary>No session token was found on the phpMyAdmin page.</summary>
	public class TokenNotFoundException : Exception
	{
		/// <summary>
		/// The parameterless form carries the fixed message; the other forms take the thrower's own
		/// text.
		/// </summary>
		public TokenNotFoundException() : base("No session token was found on the phpMyAdmin page.")
		{
		}

		public TokenNotFoundException(string message) : base(message)
		{
		}

		public TokenNotFoundException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}
}
