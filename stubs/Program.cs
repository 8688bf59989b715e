// The stand-ins from the command line (mono DorneDex.Stubs.exe [Dropbox] [GoogleDrive] [OneDrive]
// [Backblaze] [Box] [YandexDisk]): starts the web service's stand-in and the cloud services'
// stand-ins named on 127.0.0.1, prints the DORNEDEX_* settings to export before starting the
// service (with an access token or account of each cloud stand-in, as comments), tells each call
// the web service's stand-in takes on standard error, and runs until its process is ended (Ctrl+C).
using System;
using System.Collections.Generic;
using System.Threading;
using DorneDex.Stubs.BackBlaze;
using DorneDex.Stubs.Box;
using DorneDex.Stubs.Dropbox;
using DorneDex.Stubs.GoogleDrive;
using DorneDex.Stubs.OneDrive;
using DorneDex.Stubs.WebService;
using DorneDex.Stubs.YandexDisk;

namespace DorneDex.Stubs
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			var web = new WebServiceStandIn().Start();
			var settings = new List<string> { "DORNEDEX_SERVICEHOMEPAGE=" + web.BaseAddress.TrimEnd('/') };
			var notes = new List<string>();
			foreach (var name in args)
			{
				switch (name.ToLowerInvariant())
				{
					case "dropbox":
					{
						var service = new DropboxStandIn();
						settings.Add("DORNEDEX_DROPBOX_API_URL=" + service.Url);
						settings.Add("DORNEDEX_DROPBOX_CONTENT_URL=" + service.Url);
						settings.Add("DORNEDEX_DROPBOX_AUTHORIZE_URL=" + service.Url + "/oauth2/authorize");
						notes.Add("Dropbox access token: " + service.IssueToken() + ", refresh token (of an expiring token): " + service.IssueRefreshToken());
						break;
					}
					case "googledrive":
					{
						var service = new DriveStandIn();
						settings.Add("DORNEDEX_GOOGLEDRIVE_API_URL=" + service.Url);
						settings.Add("DORNEDEX_GOOGLE_TOKEN_URL=" + service.TokenUrl);
						settings.Add("DORNEDEX_GOOGLE_AUTHORIZE_URL=" + service.Url + "/o/oauth2/v2/auth");
						settings.Add("DORNEDEX_GMAIL_API_URL=" + service.Url);
						service.Log = Console.Error;
						notes.Add("Google Drive access token: " + service.IssueToken() + ", refresh token: " + service.IssueRefreshToken());
						break;
					}
					case "onedrive":
					{
						var service = new OneDriveStandIn();
						settings.Add("DORNEDEX_ONEDRIVE_API_URL=" + service.Url + "/v5.0");
						settings.Add("DORNEDEX_MICROSOFT_GRAPH_URL=" + service.Url + "/v1.0");
						settings.Add("DORNEDEX_LIVE_LOGIN_URL=" + service.Url);
						settings.Add("DORNEDEX_MICROSOFT_LOGIN_URL=" + service.Url);
						notes.Add("OneDrive access token: " + service.IssueToken() + ", refresh token: " + service.IssueRefreshToken() + ", OneDrive for Business end point: " + service.Url);
						break;
					}
					case "backblaze":
					{
						var account = Guid.NewGuid().ToString("N").Substring(0, 12);
						var key = Guid.NewGuid().ToString("N");
						var service = new B2StandIn(account, key);
						settings.Add("DORNEDEX_BACKBLAZE_API_URL=" + service.Url);
						notes.Add("Backblaze account id: " + account + ", application key: " + key);
						break;
					}
					case "box":
					{
						var service = new BoxStandIn();
						settings.Add("DORNEDEX_BOX_API_URL=" + service.Url);
						settings.Add("DORNEDEX_BOX_UPLOAD_URL=" + service.Url + "/api");
						settings.Add("DORNEDEX_BOX_AUTHORIZE_URL=" + service.Url + "/api/oauth2/authorize");
						notes.Add("Box access token: " + service.IssueToken(out var refresh) + ", refresh token: " + refresh);
						break;
					}
					case "yandexdisk":
					{
						var service = new YandexDiskStandIn();
						settings.Add("DORNEDEX_YANDEXDISK_API_URL=" + service.Url);
						settings.Add("DORNEDEX_YANDEXDISK_OAUTH_URL=" + service.Url);
						notes.Add("Yandex Disk access token: " + service.IssueToken(out var refresh) + ", refresh token: " + refresh);
						break;
					}
					default:
						Console.Error.WriteLine("Unknown stand-in: " + name + " (Dropbox, GoogleDrive, OneDrive, Backblaze, Box, YandexDisk).");
						return 1;
				}
			}

			foreach (var setting in settings)
				Console.WriteLine("export " + setting);
			foreach (var note in notes)
				Console.WriteLine("# " + note);
			Console.WriteLine("# Running; Ctrl+C stops the stand-ins. Each call to the web service is told on standard error.");
			web.Log = Console.Error;
			Thread.Sleep(Timeout.Infinite);
			return 0;
		}
	}
}
