/*
 * Holds a phpMyAdmin token together with its Scraper and treats the token as valid for 300
 * seconds. When the object is built from connection info, the Token and Scraper getters log in
 * again under a shared lock once that time has passed. When it is built from a given token and
 * scraper, no connection info is kept, so nothing is ever refreshed.
 */
using System;
using Tortevik.NET.DorneDex.Job.PhpMySql.Impl;
using Tortevik.NET.DorneDex.Job.PhpMySql.Scraping;

namespace Tortevik.NET.DorneDex.Job.PhpMySql.Handlers.Token
{
	public sealed class PhpMyAdminToken
	{
		private PhpMyAdminToken()
		{
			_syncRoot = new object();
		}

		public PhpMyAdminToken(String endPoint, String token, Scraper scraper): this()
		{
			EndPoint = endPoint;
			_scraper = scraper;
			_token = token;
			// The 300-second lifetime counts from construction, not from when the caller obtained
			// the token.
			_tokenExpired = DateTime.UtcNow.AddSeconds(300);
		}

		public PhpMyAdminToken(PhpMyAdminConnectionInfo phpMyAdminConnectionInfo) : this()
		{
			PhpMyAdminConnection = phpMyAdminConnectionInfo;
			EndPoint = phpMyAdminConnectionInfo.MyAdminEndPoint;
			RecreateToken(phpMyAdminConnectionInfo);
		}

		private void RecreateToken(PhpMyAdminConnectionInfo phpMyAdminConnectionInfo)
		{
			_token = TokenHelper.GetToken(phpMyAdminConnectionInfo.Login, phpMyAdminConnectionInfo.Password, phpMyAdminConnectionInfo.MyAdminEndPoint, out var scraper, 60000);
			_tokenExpired = DateTime.UtcNow.AddSeconds(300);
			_scraper = scraper;
		}

		public PhpMyAdminConnectionInfo PhpMyAdminConnection
		{
			get;
		}

		public String EndPoint
		{
			get;
		}

		private volatile Scraper _scraper;
		private String _token;
		private DateTime _tokenExpired;
		private readonly object _syncRoot;

		public Scraper Scraper
		{
			get
			{
				lock (_syncRoot)
				{
					if (DateTime.UtcNow > _tokenExpired && PhpMyAdminConnection != null)
					{
						RecreateToken(PhpMyAdminConnection);
					}

					if (_scraper == null)
					{
						// A null scraper is replaced once and then reused by later reads.
						_scraper = new Scraper();
					}
				}

				return _scraper;
			}
		}

		public String Token
		{
			get
			{
				lock (_syncRoot)
				{
					if (DateTime.UtcNow > _tokenExpired && PhpMyAdminConnection != null)
					{
						RecreateToken(PhpMyAdminConnection);
					}
				}

				return _token;
			}
		}
	}
}
