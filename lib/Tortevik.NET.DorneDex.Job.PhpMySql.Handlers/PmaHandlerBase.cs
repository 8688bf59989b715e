using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using NLog;
using Tortevik.NET.DorneDex.Job.PhpMySql.Handlers.Common.Helper;
using Tortevik.NET.DorneDex.Job.PhpMySql.Handlers.Token;
using Tortevik.NET.DorneDex.Job.PhpMySql.Impl;
using Tortevik.NET.DorneDex.Job.PhpMySql.Scraping;
using Tortevik.NET.DorneDex.Job.PhpMySql.Scraping.Export;

namespace Tortevik.NET.DorneDex.Job.PhpMySql.Handlers
{
	/// <summary>
	/// What the phpMyAdmin handlers share: the login (DoAuthenticate of each version gives the token,
	/// the server index and the session), the query that carries them, and the pages that did not
	/// change from version 3 to 4 (database list, export.php, upload limit, start page version).
	/// </summary>
	internal abstract class PmaHandlerBase : IPmaHandler
	{
		private static readonly Regex DatabaseCheckbox = new Regex("<input[^>]*?name=\"selected_dbs\\[\\]\"[^>]*?value=\"(?<name>[^\"]*)\"", RegexOptions.IgnoreCase | RegexOptions.Compiled);

		protected PmaHandlerBase(string endPoint)
		{
			EndPoint = endPoint;
		}

		public string EndPoint { get; }

		public PhpMyAdminToken Token { get; private set; }

		public int InstanseIndex { get; private set; } = 1;

		public void Authenticate(string login, string password, string mySqlInstanceName, CancellationToken cancellationToken)
		{
			DoAuthenticate(login, password, mySqlInstanceName, out var token, out var instanseIndex, out var scraper, cancellationToken);
			InstanseIndex = instanseIndex;
			Token = new PhpMyAdminToken(EndPoint, token, scraper);
		}

		protected abstract void DoAuthenticate(string login, string password, string mySqlInstanceName, out string token, out int instanseIndex, out Scraper scraper, CancellationToken cancellationToken);

		/// <summary>token=T, with server=N when the instance is not the first.</summary>
		protected string GetAuthQuery()
		{
			var token = Token?.Token;
			return InstanseIndex != 1 ? $"token={token}&server={InstanseIndex}" : $"token={token}";
		}

		/// <summary>The names of the databases page's check boxes (server_databases.php).</summary>
		public virtual string[] GetDatabases(CancellationToken cancellationToken)
		{
			var content = Token.Scraper.Get(HttpWebHelper.ChangePage(EndPoint, "server_databases.php"), GetAuthQuery(), cancellationToken);
			return ParseDatabases(content.ToString());
		}

		internal static string[] ParseDatabases(string page)
		{
			return DatabaseCheckbox.Matches(page).Cast<Match>()
				.Select(m => System.Net.WebUtility.HtmlDecode(m.Groups["name"].Value))
				.Where(name => !string.IsNullOrEmpty(name))
				.Distinct()
				.ToArray();
		}

		public abstract void ExecuteScript(string script, CancellationToken cancellationToken);

		/// <summary>The PMA_VERSION of the start page (no login needed), or null when the page has none.</summary>
		public virtual Version GetShortVersion(CancellationToken cancellationToken)
		{
			var scraper = Token?.Scraper ?? new Scraper();
			var content = scraper.Get(EndPoint, cancellationToken);
			return ParseVersion(VersionHelper.ExtractStartPagePmaVersion(content.ToString()));
		}

		/// <summary>The leading numbers of a version text ("4.9.2deb1" gives 4.9.2), or null.</summary>
		internal static Version ParseVersion(string text)
		{
			var match = Regex.Match(text ?? string.Empty, @"^\s*(\d+)(\.\d+){1,3}");
			return match.Success ? new Version(match.Value.Trim()) : null;
		}

		public abstract XElement GetLongVersion(CancellationToken cancellationToken);

		/// <summary>Posts the export form to export.php and writes the answer to the option's path.</summary>
		public virtual void ExportBackup(string dbName, ExportOption exportOption, PhpMyAdminBackupOptions phpMyAdminBackupOptions, CancellationToken cancellationToken)
		{
			Log.Debug("{0}. DbName: \"{1}\"; Options: \"{2}\".", nameof(ExportBackup), dbName, phpMyAdminBackupOptions);
			var data = ExportHelper.GetExporQuery(phpMyAdminBackupOptions.CharSet, Compression.None, phpMyAdminBackupOptions, dbName) + "&" + GetAuthQuery();
			var content = Token.Scraper.GetAsStream(HttpWebHelper.ChangePage(EndPoint, "export.php"), data, ExportHelper.GetExportTimeoutSec(), cancellationToken);
			using (var stream = content.Stream)
			{
				if (stream == null)
				{
					throw new InvalidOperationException(global::Net.Tortevik.DorneDex.Client.Resources.Data.Strings.Dst_PhpMyAdminFailedExportData);
				}

				var info = new FileInfo(exportOption.Path);
				if (info.Exists)
				{
					info.Delete();
				}

				using (var fileStream = info.OpenWrite())
				{
					stream.CopyTo(fileStream, 2 * 1024 * 1024);
				}
			}
		}

		public abstract void UploadZip(FileInfo commpressedFile, CancellationToken cancellationToken);

		public virtual long GetUploadLimit(CancellationToken cancellationToken)
		{
			return ImportHelper.GetUploadLimit(Token, cancellationToken);
		}

		public abstract string VersionRange();

		public override string ToString()
		{
			return $"{GetType().Name} ({VersionRange()}): {EndPoint}";
		}

		private static Logger Log => LogManager.GetCurrentClassLogger();
	}
}
