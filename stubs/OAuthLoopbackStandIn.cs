// Stand-in plumbing shared by the stand-ins of cloud services signed in to by OAuth2 with refresh
// tokens (Box, Yandex Disk), which can't be had here: the access and refresh tokens they issued, and
// their token endpoints' grants (a code their authorization page showed, or a refresh token they
// issued, each used once).
using System.Collections.Generic;

namespace DorneDex.Stubs
{
	public abstract class OAuthLoopbackStandIn : LoopbackStandIn
	{
		private readonly HashSet<string> _tokens = new HashSet<string>();
		private readonly HashSet<string> _refreshTokens = new HashSet<string>();

		/// <summary>The last number given out; the stand-in's ids and tokens count on from it.</summary>
		protected int _next;

		protected OAuthLoopbackStandIn(int lastNumber = 0)
		{
			_next = lastNumber;
		}

		/// <summary>An access token as the sign-in would give, and the refresh token that renews it.</summary>
		public string IssueToken(out string refreshToken)
		{
			lock (Sync)
			{
				refreshToken = "refresh" + (++_next);
				_refreshTokens.Add(refreshToken);
				var token = "token" + (++_next);
				_tokens.Add(token);
				return token;
			}
		}

		public string IssueToken() => IssueToken(out _);

		public void ExpireTokens()
		{
			lock (Sync) _tokens.Clear();
		}

		/// <summary>Whether the access token was issued and has not expired.</summary>
		protected bool IsIssued(string token) => _tokens.Contains(token);

		/// <summary>
		/// The token endpoint's grant of a form from a client (client_id): a new access token and its
		/// refresh token for a code the authorization page showed or a refresh token issued, not used
		/// yet; else null.
		/// </summary>
		protected string Grant(Dictionary<string, string> form, out string refreshToken)
		{
			form.TryGetValue("grant_type", out var grant);
			form.TryGetValue("code", out var code);
			form.TryGetValue("refresh_token", out var used);
			bool valid = grant == "authorization_code" ? TakeCode(code) : grant == "refresh_token" && _refreshTokens.Remove(used ?? string.Empty);
			if (!valid || !form.ContainsKey("client_id"))
			{
				refreshToken = null;
				return null;
			}
			return IssueToken(out refreshToken);
		}
	}
}
