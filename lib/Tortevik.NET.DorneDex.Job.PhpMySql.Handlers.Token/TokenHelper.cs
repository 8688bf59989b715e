using Tortevik.NET.DorneDex.Job.PhpMySql.Scraping;

namespace Tortevik.NET.DorneDex.Job.PhpMySql.Handlers.Token
{
	/// <summary>
	/// The handlers' way to log in to phpMyAdmin: the login of the scraping layer
	/// (Scraping.Token.TokenHelper), which gives the session token and the scraper holding the session.
	/// </summary>
	internal static class TokenHelper
	{
		internal static string GetToken(string user, string password, string url, out Scraper scraper, int? timeout = null)
		{
			return Scraping.Token.TokenHelper.GetToken(user, password, url, out scraper, timeout);
		}
	}
}
