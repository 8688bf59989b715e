/*
 * Drives a phpMyAdmin 3.x panel. Login yields a token and a scraper, and that token is then used
 * for script execution, the version lookup and backup upload. Script execution and backup upload
 * turn an error response into an exception.
 */
using System.IO;
using System.Threading;
using System.Xml.Linq;

using Newtonsoft.Json;

using NLog;

using Tortevik.NET.DorneDex.Job.PhpMySql.Handlers.Common.Helper;
using Tortevik.NET.DorneDex.Job.PhpMySql.Handlers.Token;
using Tortevik.NET.DorneDex.Job.PhpMySql.Scraping;

namespace Tortevik.NET.DorneDex.Job.PhpMySql.Handlers.PMA3
{
	using Tortevik.NET.DorneDex.Job.PhpMySql.Handlers.PMA3.Helpers;

	internal class Pma3Handler : PmaHandlerBase
	{

		#region static

		private static Logger Log => LogManager.GetCurrentClassLogger();

		#endregion

		public Pma3Handler(string endPoint)
			: base(endPoint) { }

		protected override void DoAuthenticate(
			string login, string password, 
			string mySqlInstanceName, 
			out string token, out int instanseIndex, out Scraper scraper, 
			CancellationToken cancellationToken)
		{
			// This handler does no instance selection: mySqlInstanceName is not used, and the
			// index is always 1.
			token = TokenHelper.GetToken(login, password, EndPoint, out scraper);
			instanseIndex = 1;
		}

		public override void ExecuteScript(string script, CancellationToken cancellationToken)
		{
			var log = Log;
			log.Debug("{0}. Begin. Script.Length: \"{1}\".", nameof(ExecuteScript), script.Length);
			var result = ScriptExecutorHelper.ExecuteScript(Token, script, cancellationToken);
			// The reply is either an HTML page or JSON. A leading '<' sends it to HTML error
			// scanning; anything else is deserialised as ExecuteScriptResponse. When success is
			// false, it raises InvalidOperationException with the error markup reduced to plain
			// text by ExtractInnerXml.
			if (result.StartsWith("<"))
			{
				Pma3ErrorParseHelper.CheckError(result);
			}
			else
			{
				var json = JsonConvert.DeserializeObject<ExecuteScriptResponse>(result);
				if (!json.Success)
				{
					throw new System.InvalidOperationException(ExportHelper.ExtractInnerXml(json.Error));
				}
			}
			log.Debug("{0}. Return.", nameof(ExecuteScript));
		}

		public override XElement GetLongVersion(CancellationToken cancellationToken)
		{
			var log = Log;
			log.Debug(nameof(GetLongVersion));
			var result = new XElement("PhpMyAdminVersionInfo");
			VersionHelper.GetVersion(Token, GetAuthQuery());
			log.Debug("{0}. Return: \"{1}\".", nameof(GetLongVersion), result);
			return result;
		}

		public override void UploadZip(FileInfo commpressedFile, CancellationToken cancellationToken)
		{
			var htmlPage = ImportHelper.ExecuteUploadBackup(Token, commpressedFile, cancellationToken);
			// The upload answers with an HTML page, so errors are found by scanning its error
			// divs.
			Pma3ErrorParseHelper.CheckError(htmlPage);
		}

		public override string VersionRange()
		{
			return "3.*";
		}
	}
}
