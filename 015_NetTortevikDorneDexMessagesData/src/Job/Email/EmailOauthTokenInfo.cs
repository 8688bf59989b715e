using System;

namespace Net.Tortevik.DorneDex.Messages.Data.Job.Email
{
    /// <summary>
    /// OAuth 2.0 token information
    /// </summary>
    public class EmailOauthTokenInfo
    {
        /// <summary>
        /// Gets or sets OAuth 2.0 access token
        /// </summary>
        public string AccessToken { get; set; }

        /// <summary>
        /// Gets or sets OAuth 2.0 refresh token
        /// </summary>
        public string RefreshToken { get; set; }

        /// <summary>
        /// Gets or sets OAuth 2.0 token expiration time
        /// </summary>
        public DateTime ExpiresAt { get; set; }

        /// <summary>
        /// Gets or sets the email account used for OAuth authentication
        /// </summary>
        public string AccountEmail { get; set; }

        /// <summary>
        /// Determines if the token has expired
        /// </summary>
        /// <returns>True if token has expired</returns>
        public bool IsExpired()
        {
            // A null or empty access token counts as expired, so callers treat a never-issued
            // token the same as a stale one and go to refresh. ExpiresAt is compared against
            // DateTime.UtcNow, so it must be stored in UTC. A token with 3 minutes left already
            // reports expired.
            if (string.IsNullOrEmpty(AccessToken))
            {
                return true;
            }

            // Add some buffer time for token refresh
            return DateTime.UtcNow >= ExpiresAt.AddMinutes(-5);
        }
    }
}
