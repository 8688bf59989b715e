using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace Net.Tortevik.DorneDex.Tools.Uri
{
	public static class UriTools
	{
		#region Private constants

		/// <summary> DNS hostname subdomain patterh.
		/// RFC 5890: "xn--"+tag[2], for example "xn--p1ai".
		/// RFC 952 + RFC 1123: [A-Za-z0-9][A-Za-z0-9\-]{0,61}[A-Za-z0-9]
		/// http://stackoverflow.com/questions/5733588/jsr-303-hostname-validator-and-the-5-character-tld-that-wasnt
		/// The TLD can be from 2 up to 63 characters long. The first and last characters are alpha-numeric, as are any characters between.
		/// A hyphen cannot appear as the first or as the last character of a domain name, nor can two hyphens appear together.
		/// There is no limit on the length of a domain component (or label) — except that each part of the TLD cannot be more than 63 characters.
		/// The TLD part cannot begin with a number, but each component between the dots can. </summary>
		private const string SubdomainPattern = @"((xn--[a-z0-9\-]{1,58}[a-z0-9])|([a-z0-9]((\-(?!\-)|[a-z0-9]){0,61}[a-z0-9])?))";

		#endregion

		#region Public methods

		public static bool IsWellFormed(string uri, params string[] schemes)
		{
			if (schemes == null || !schemes.Any())
				throw new ArgumentException("Schemes can't be null or empty.", nameof(schemes));

			var schemesPattern = String.Join("|", schemes);

			var pattern = $@"^({schemesPattern}):\/\/({SubdomainPattern}\.)+({SubdomainPattern})(:[1-9][0-9]*)?[\/]?$";

			return Regex.IsMatch(uri, pattern, RegexOptions.IgnoreCase);
		}

		#endregion
	}
}
