using System;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using NLog;
using PRINORA.Channel.Contract.DataContract.DbmsBinPathResolver.MySql;
using Tortevik.Net.DorneDex.Service.Context;

namespace Tortevik.Net.DorneDex.Service.PRINORA.DbmsBinPathResolver.MySql
{
	/// <summary>
	/// The archives of MySQL/MariaDB tools that the desktop app offers to download when none are
	/// found: a JSON list of MySqlBinFilesDownloadVersionInfo (Name, DownloadUrl, ArchiveSizeBytes,
	/// UnpackedSizeBytes, LicenseUrl) read from the address of the setting
	/// DORNEDEX_MYSQL_BIN_CATALOG_URL (environment). Without the setting, or when the list cannot be
	/// read, none is offered.
	/// </summary>
	public static class MySqlBinFilesDownloadCatalog
	{
		public const string CatalogUrlVariable = "DORNEDEX_MYSQL_BIN_CATALOG_URL";

		public static MySqlBinFilesDownloadVersionInfo[] GetVersions(ServiceContext serviceContext)
		{
			var url = Environment.GetEnvironmentVariable(CatalogUrlVariable);
			if (string.IsNullOrWhiteSpace(url))
			{
				Log.Debug("{0}. No catalog address ({1}).", nameof(GetVersions), CatalogUrlVariable);
				return new MySqlBinFilesDownloadVersionInfo[0];
			}

			try
			{
				string json;
				using (var client = new WebClient { Encoding = Encoding.UTF8 })
				using (serviceContext.CancellationToken.Register(client.CancelAsync))
				{
					json = client.DownloadString(new Uri(url));
				}

				var versions = JsonConvert.DeserializeObject<MySqlBinFilesDownloadVersionInfo[]>(json) ?? new MySqlBinFilesDownloadVersionInfo[0];
				return Array.FindAll(versions, v => v != null && !string.IsNullOrWhiteSpace(v.DownloadUrl));
			}
			catch (Exception ex)
			{
				Log.Warn(ex, "{0}. Failed to read the catalog \"{1}\".", nameof(GetVersions), url);
				return new MySqlBinFilesDownloadVersionInfo[0];
			}
		}

		private static Logger Log => LogManager.GetCurrentClassLogger();
	}
}
