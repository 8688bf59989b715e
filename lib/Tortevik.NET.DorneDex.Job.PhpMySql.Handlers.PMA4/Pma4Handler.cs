using System.IO;
using System.Threading;
using System.Xml.Linq;
using Newtonsoft.Json;
using Tortevik.NET.DorneDex.Job.PhpMySql.Handlers.Common.Helper;
using Tortevik.NET.DorneDex.Job.PhpMySql.Handlers.PMA3.Helpers;
using Tortevik.NET.DorneDex.Job.PhpMySql.Handlers.PMA4.Helpers;
using Tortevik.NET.DorneDex.Job.PhpMySql.Handlers.Token;
using Tortevik.NET.DorneDex.Job.PhpMySql.Scraping;

namespace Tortevik.NET.DorneDex.Job.PhpMySql.Handlers.PMA4
{
	/// <summary>
	/// Handler for the version 4 panel (up to 5.0): the login form of index.php with the server
	/// chosen by name, scripts through import.php answered in JSON, and the version 4 upload errors.
	/// </summary>
	internal class Pma4Handler : PmaHandlerBase
	{
		public Pma4Handler(string endPoint)
			: base(endPoint)
		{
		}

		protected override void DoAuthenticate(string login, string password, string mySqlInstanceName, out string token, out int instanseIndex, out Scraper scraper, CancellationToken cancellationToken)
		{
			// The scraper comes out of the login, so the token must be fetched before the instance
			// lookup below can run.
			token = TokenHelper.GetToken(login, password, EndPoint, out scraper);
			// With no instance name the index is 1, the panel's first server. Otherwise the name
			// is looked up on the panel's page, read with the scraper the login returned.
			instanseIndex = string.IsNullOrEmpty(mySqlInstanceName)
				? 1
				: HttpWebHelper.GetInstanseIndex(scraper.Get(EndPoint, cancellationToken), mySqlInstanceName);
		}

		public override void ExecuteScript(string script, CancellationToken cancellationToken)
		{
			var result = ScriptExecutorHelper.ExecuteScript(Token, script, cancellationToken);
			// A reply starting with "<" is HTML, not JSON. The version 3 parser checks it, and if
			// that does not throw, the script counts as run.
			if (result.StartsWith("<"))
			{
				Pma3ErrorParseHelper.CheckError(result);
				return;
			}

			var response = JsonConvert.DeserializeObject<ExecuteScriptResponse>(result);
			// A JSON reply with Success false becomes an InvalidOperationException carrying the
			// inner XML of its Error.
			if (!response.Success)
			{
				throw new System.InvalidOperationException(ExportHelper.ExtractInnerXml(response.Error));
			}
		}

		public override XElement GetLongVersion(CancellationToken cancellationToken)
		{
			var result = new XElement("PhpMyAdminVersionInfo");
			// Each key VersionHelper reports becomes a child element named after it, holding its
			// value.
			foreach (var version in VersionHelper.GetVersion(Token, GetAuthQuery()))
			{
				result.Add(new XElement(version.Key, version.Value));
			}

			return result;
		}

		public override void UploadZip(FileInfo commpressedFile, CancellationToken cancellationToken)
		{
			var result = ImportHelper.ExecuteUploadBackup(Token, commpressedFile, cancellationToken);
			// Upload errors are checked by the version 4 parser; a reply it accepts ends the call
			// quietly.
			Pma4ErrorParseHelper.CheckUploadBackupError(result);
		}

		public override string VersionRange() => "4.*";
	}
}
