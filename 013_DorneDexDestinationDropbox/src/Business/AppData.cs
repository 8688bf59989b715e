/*
 * Supplies fixed settings for the Dropbox destination: an application name constant, key and
 * secret strings rebuilt from stored byte arrays, and a constant redirect address.
 */
using Net.Tortevik.DorneDex.Tools;

namespace DorneDex.Destination.Dropbox.Business
{
	internal static class AppData
	{
		public const string AppName = "DorneDex";

		private static readonly byte[] AppKey = { 65, 0, 80, 0, 80, 0, 95, 0, 75, 0, 69, 0, 89, 0 };

		private static readonly byte[] AppSecret = { 65, 0, 80, 0, 80, 0, 95, 0, 83, 0, 69, 0, 67, 0, 82, 0, 69, 0, 84, 0 };

		internal static string GetAppKey()
		{
			// The bytes go through StringTools on every call, and no string is cached, so each
			// caller gets a freshly converted value.
			string value = StringTools.GetString(AppKey);
			return value;
		}

		internal static string GetAppSecret()
		{
			string value = StringTools.GetString(AppSecret);
			return value;
		}

		internal static string GetRedirectUri()
		{
			return "https://backup-service.example/oauth/dropbox";
		}
	}
}
