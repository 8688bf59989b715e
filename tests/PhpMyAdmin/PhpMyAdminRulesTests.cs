using System;
using Tortevik.NET.DorneDex.Job.PhpMySql.Handlers;
using Tortevik.NET.DorneDex.Job.PhpMySql.Handlers.Common.Helper;
using Tortevik.NET.DorneDex.Job.PhpMySql.Handlers.PMA3.Helpers;
using Tortevik.NET.DorneDex.Job.PhpMySql.Handlers.PMA4.Helpers;
using Tortevik.NET.DorneDex.Job.PhpMySql.Impl;
using Tortevik.NET.DorneDex.Job.PhpMySql.Scraping;
using Tortevik.NET.DorneDex.Job.PhpMySql.Scraping.Export;
using Tortevik.NET.DorneDex.Job.PhpMySql.Scraping.Export.ExportOptions;
using Xunit;

namespace Tests.PhpMyAdmin
{
	public class PhpMyAdminRulesTests
	{
		[Fact]
		public void ExportQueryCarriesTheDatabaseCharsetAndCompression()
		{
			// The query starts with the export type, the file charset and the database, in that
			// order.
			var query = ExportHelper.GetExporQuery(FileCharSet.utf_8, Compression.Gzipped, new PhpMyAdminBackupOptions(), "shop");
			Assert.StartsWith("export_type=server&charset_of_file=utf-8&db_select[]=shop&", query);
			Assert.Contains("&compression=gzip&", query);
			// phpMyAdmin 5.2 fails an export without it.
			Assert.Contains("&filename_template=", query);
		}

		[Theory]
		[InlineData(nameof(PhpMyAdminBackupOptions.SqlDropTable), true, "&sql_drop_table=something")]
		[InlineData(nameof(PhpMyAdminBackupOptions.SqlIfNotExists), true, "&sql_if_not_exists=something")]
		[InlineData(nameof(PhpMyAdminBackupOptions.SqlType), SqlType.REPLACE, "&sql_type=REPLACE")]
		[InlineData(nameof(PhpMyAdminBackupOptions.SqlCompatibility), SqlCompatibility.ANSI, "&sql_compatibility=ANSI")]
		[InlineData(nameof(PhpMyAdminBackupOptions.SqlMaxQuerySize), 1000, "&sql_max_query_size=1000")]
		[InlineData(nameof(PhpMyAdminBackupOptions.SqlData), false, "&sql_structure_or_data=structure&")]
		public void ExportQuerySendsEachMarkedOption(string property, object value, string expected)
		{
			var options = new PhpMyAdminBackupOptions();
			// Only the named property is set, by reflection; every other option keeps its default.
			typeof(PhpMyAdminBackupOptions).GetProperty(property).SetValue(options, value);
			Assert.Contains(expected, ExportHelper.GetExporQuery(FileCharSet.utf_8, Compression.None, options, "db"));
		}

		[Fact]
		public void ExportQueryLeavesOutFalseFlags()
		{
			// A false flag leaves its field out entirely rather than sending it empty or false.
			var options = new PhpMyAdminBackupOptions { SqlDropTable = false };
			Assert.DoesNotContain("sql_drop_table", ExportHelper.GetExporQuery(FileCharSet.utf_8, Compression.None, options, "db"));
		}

		[Theory]
		[InlineData("<html><body><div class=\"error\">#1064 - syntax error</div></body></html>", "#1064 - syntax error")]
		[InlineData("<html><body><div class=\"error\">Javascript must be enabled</div><p>ok</p></body></html>", null)]
		[InlineData("<html><body><div class=\"success\">Import has been successfully finished</div></body></html>", null)]
		public void Pma3PageErrorsAreThrown(string page, string error)
		{
			// Record.Exception gives null when CheckError does not throw, so a row with a null
			// error asserts that the page passes.
			var exception = Record.Exception(() => Pma3ErrorParseHelper.CheckError(page));
			// The second row shows that an error div with this text is not thrown. The third shows
			// that a success div is not thrown either.
			if (error == null)
			{
				Assert.Null(exception);
			}
			else
			{
				Assert.Contains(error, exception.Message);
			}
		}

		[Theory]
		[InlineData("<html><body><div id=\"page_content\"><div class=\"error\">Access denied</div></div></body></html>", "Access denied")]
		[InlineData("<html><body><div id=\"page_content\"><div class=\"success\">Done</div></div></body></html>", null)]
		public void Pma4UploadErrorsAreThrown(string page, string error)
		{
			var exception = Record.Exception(() => Pma4ErrorParseHelper.CheckUploadBackupError(page));
			// The message is compared trimmed, so whitespace around the div's text does not count.
			// A page without an error gives null on both sides.
			Assert.Equal(error, exception?.Message.Trim());
		}

		[Theory]
		[InlineData("<script>var common = {PMA_VERSION:\"4.9.2deb1\"};</script>", "4.9.2")]
		[InlineData("<script>CommonParams.setAll({PMA_VERSION:\"5.2.1\",auth_type:\"cookie\"});</script>", "5.2.1")]
		[InlineData("<html>no version here</html>", null)]
		public void VersionIsReadFromTheStartPage(string page, string expected)
		{
			// A suffix after the numbers is dropped: "4.9.2deb1" gives 4.9.2. A page with no
			// PMA_VERSION gives null through both calls.
			var version = PmaHandlerBase.ParseVersion(VersionHelper.ExtractStartPagePmaVersion(page));
			Assert.Equal(expected == null ? null : new Version(expected), version);
		}

		[Theory]
		[InlineData("<form><input type=\"hidden\" name=\"token\" value=\"a1b2\" /></form>", "a1b2")]
		[InlineData("<a href=\"index.php?token=0123456789abcdef0123456789abcdef&db=x\">x</a>", "0123456789abcdef0123456789abcdef")]
		[InlineData("<p>no token</p>", "")]
		public void TokenIsScrapedFromThePage(string page, string expected)
		{
			// A hidden token input and a token argument in a link both count. A page without a
			// token gives an empty string, not null.
			Assert.Equal(expected, HttpWebHelper.ExtractToken(page));
		}

		[Fact]
		public void DatabasesAreReadFromTheCheckboxesOfTheDatabasesPage()
		{
			const string page = "<table id=\"tabledatabases\"><tr><td><input type=\"checkbox\" name=\"selected_dbs[]\" value=\"shop\" /></td></tr>"
				+ "<tr><td><input type=\"checkbox\" name=\"selected_dbs[]\" value=\"a&amp;b\" /></td></tr></table>";
			// Names come from the checkbox values with HTML entities decoded: "a&amp;b" gives
			// "a&b".
			Assert.Equal(new[] { "shop", "a&b" }, PmaHandlerBase.ParseDatabases(page));
		}
	}
}
