/*
 * Checks a phpMyAdmin 4 backup upload response for error boxes and throws them as one exception.
 */
using System;
using System.Linq;

using HtmlAgilityPack;

using NLog;

namespace Tortevik.NET.DorneDex.Job.PhpMySql.Handlers.PMA4.Helpers
{
	public static class Pma4ErrorParseHelper
	{
		private static Logger Log => LogManager.GetCurrentClassLogger();

		public static void CheckUploadBackupError(string text)
		{
			var log = Log;
			log.Debug("{0}. HtmlTextl.Length: {1}", nameof(CheckUploadBackupError), text.Length);
			var doc = new HtmlDocument();
			doc.LoadHtml(text);
			// Only the page_content div is searched: its inner HTML is reparsed as a separate
			// document, so error divs outside it are ignored. A page without that div throws
			// NullReferenceException here.
			var page = doc.DocumentNode.SelectSingleNode("/html/body/div[@id=\"page_content\"]").InnerHtml;
			doc = new HtmlDocument();
			doc.LoadHtml(page);
			// Unlike the 3.x parser, only texts containing "Javascript" are filtered out. The
			// remaining texts are joined by newlines and thrown when non-blank.
			var errors = doc.DocumentNode.SelectNodes("//div[@class=\"error\"]")
				?.Select(node => node.InnerText)
				.Where(s => !s.Contains("Javascript"))
				.ToArray();
			if (errors != null && errors.Any())
			{
				var errorText = string.Join(Environment.NewLine, errors);
				if (!string.IsNullOrWhiteSpace(errorText))
				{
					var script = doc.DocumentNode.SelectSingleNode("/html/body/div[2]/code/text()[1]");
					var result = errorText + Environment.NewLine + script?.InnerText;
					log.Error($"{nameof(CheckUploadBackupError)}. ParsedErrorText: {result}");
					throw new Exception(result);
				}
			}

			log.Debug($"{nameof(CheckUploadBackupError)}. Return. ");
		}
	}
}
