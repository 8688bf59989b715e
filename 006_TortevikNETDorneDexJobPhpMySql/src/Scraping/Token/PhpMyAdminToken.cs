/*
 * Holds a phpMyAdmin session token, and the Scraper it was obtained with, for one connection,
 * logging in when constructed. Token and Scraper share one lock and one expiry time. Reading
 * either property after expiry logs in again and replaces both values.
 */
using Tortevik.NET.DorneDex.Job.PhpMySql.Impl;
using System;

namespace Tortevik.NET.DorneDex.Job.PhpMySql.Scraping.Token
{
    public sealed class PhpMyAdminToken
    {
        private readonly object SynkRoot = new object();
        private readonly PhpMyAdminConnectionInfo _phpMyAdminConnectionInfo;
        private string _token;
        private DateTime _tokenExpired;
        private Scraper _scraper;

        public PhpMyAdminToken(PhpMyAdminConnectionInfo phpMyAdminConnectionInfo)
        {
            _phpMyAdminConnectionInfo = phpMyAdminConnectionInfo;
            // EndPoint keeps the configured address even when TokenHelper had to fall back to the
            // FixUrl form to log in.
            EndPoint = phpMyAdminConnectionInfo.MyAdminEndPoint;
            RecreateToken(phpMyAdminConnectionInfo);
        }

        private void RecreateToken(PhpMyAdminConnectionInfo phpMyAdminConnectionInfo)
        {
            _token = TokenHelper.GetToken(phpMyAdminConnectionInfo.Login, phpMyAdminConnectionInfo.Password, phpMyAdminConnectionInfo.MyAdminEndPoint, out var scraper, 60000);
            // Expiry is counted in UTC from the end of the login, which carries a fixed 60000
            // timeout.
            _tokenExpired = DateTime.UtcNow.AddSeconds(300);//5 min expiration
            _scraper = scraper;
        }

        public string EndPoint { get; }
        public Scraper Scraper
        {
            get
            {
                lock (SynkRoot)
                {
                    // Checking and renewing under the lock means concurrent readers trigger at
                    // most one login for each expiry.
                    if (DateTime.UtcNow > _tokenExpired)
                        RecreateToken(_phpMyAdminConnectionInfo);
                    return _scraper;
                }
            }
        }
        public string Token
        {
            get
            {
                lock (SynkRoot)
                {
                    if (DateTime.UtcNow > _tokenExpired)
                        RecreateToken(_phpMyAdminConnectionInfo);
                    return _token;
                }
            }
        }
    }
}
