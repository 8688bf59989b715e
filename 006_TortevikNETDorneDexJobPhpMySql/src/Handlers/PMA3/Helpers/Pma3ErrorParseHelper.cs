/*
 * Turns error boxes in a phpMyAdmin 3 HTML response into an exception. Matching texts are joined
 * by newlines and, when non-blank, thrown together with the text of the code block in the second
 * body div.
 */
using System;
using System.Linq;

using HtmlAgilityPack;

using NLog;

namespace Tortevik.NET.DorneDex.Job.PhpMySql.Handlers.PMA3.Helpers
{
	internal static class Pma3ErrorParseHelper
	{
		private static Logger Log => LogManager.GetCurrentClassLogger();

		internal static void CheckError(string htmlText)
		{
			var log = Log;
			log.Debug("{0}. HtmlTextl.Length: \"{1}\"", nameof(CheckError), htmlText.Length);
			HtmlDocument doc = new HtmlDocument();
			doc.LoadHtml(htmlText);
			// Only divs whose class attribute is exactly "error" match. Texts mentioning
			// "Javascript" or "root with no password" are ignored.
			var errors = doc.DocumentNode.SelectNodes("//div[@class=\"error\"]")
				?.Select(node => node.InnerText)
				.Where(s => !s.Contains("Javascript") && !s.Contains("root with no password"))
				.ToArray();
			if (errors != null && errors.Length != 0)
			{
				var errorText = string.Join(Environment.NewLine, errors);
				if (!string.IsNullOrWhiteSpace(errorText))
				{
					var script = doc.DocumentNode.SelectSingleNode("/html/body/div[2]/code/text()[1]");
					var result = errorText + Environment.NewLine + script?.InnerText;
					log.Error("{0}. ParsedErrorText: \"{1}\"", nameof(CheckError), result);
					throw new Exception(result);
				}
			}
			log.Debug("{0}. Return", nameof(CheckError));
		}
	}
}
