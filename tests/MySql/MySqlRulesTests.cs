using System;
using System.IO;
using System.Linq;
using Net.Tortevik.DorneDex.Job.CliConnection;
using Tortevik.NET.DorneDex.Job.MySql.Business;
using Tortevik.NET.DorneDex.Job.MySql.Helpers;
using Tortevik.NET.DorneDex.Job.MySql.impl.Connection;
using Tortevik.NET.DorneDex.Job.MySql.impl.Operations;
using Xunit;

namespace Tests.MySql
{
	/// <summary>The rules the MySQL job's tool runs rest on: command lines, versions, errors, binary logs.</summary>
	public class MySqlRulesTests
	{
		/// <summary>
		/// With the password in the environment, or an empty one, --password is left out. With
		/// noCreateDb the name goes without --databases, and a null database adds nothing. Quotes
		/// and backslashes in quoted values are backslash-escaped, and every value ends with a
		/// space.
		/// </summary>
		[Theory]
		[InlineData("db1", "pw", "shop", false, false, "--host db1 --port 3306 --user \"root\" --password=\"pw\" --databases \"shop\" ")]
		[InlineData("db1", "pw", "shop", true, false, "--host db1 --port 3306 --user \"root\" --databases \"shop\" ")]
		[InlineData("db1", "", "sh\"op", false, true, "--host db1 --port 3306 --user \"root\" \"sh\\\"op\" ")]
		[InlineData("db1", "p\\", null, false, false, "--host db1 --port 3306 --user \"root\" --password=\"p\\\\\" ")]
		public void DumpCommandLine_HoldsTheConnection_PasswordOnlyOutOfTheEnvironment_AndEscapesQuotedValues(
			string host, string password, string db, bool passwordInEnv, bool noCreateDb, string expected)
		{
			Assert.Equal(expected, MySqlCliArgsHelper.GetMySqlDumpCliArgs(host, 3306, "root", password, db, passwordInEnv, noCreateDb, 30).ToString());
		}

		/// <summary>
		/// MariaDB's number is taken from the Distrib part and MySQL's from after Ver. A line with
		/// no version gives null.
		/// </summary>
		[Theory]
		[InlineData("mysqldump  Ver 10.19 Distrib 10.11.6-MariaDB, for debian-linux-gnu (x86_64)", "10.11.6")]
		[InlineData("mysqldump  Ver 8.0.36 for Linux on x86_64 (MySQL Community Server - GPL)", "8.0.36")]
		[InlineData("mysqldump: unknown option", null)]
		public void MySqlDumpVersion_IsReadFromItsVersionLine(string line, string expected)
		{
			Assert.Equal(expected, DumpHelper.ParseMySqlDumpVersion(line)?.ToString());
		}

		/// <summary>
		/// Output is edition-major.minor.patch. The edition is the word after the first dash and
		/// empty without one. Missing numbers become 0, and text that does not parse becomes the
		/// edition with 0.0.0.
		/// </summary>
		[Theory]
		[InlineData("10.11.6-MariaDB-0+deb12u1", "MariaDB-10.11.6")]
		[InlineData("8.0.32-MySQL Community", "MySQL-8.0.32")]
		[InlineData("5.7", "-5.7.0")]
		[InlineData("custom", "custom-0.0.0")]
		public void ServerVersion_SplitsEditionAndNumbers(string description, string expected)
		{
			Assert.Equal(expected, new MySqlServerVersion(description).ToString());
		}

		/// <summary>
		/// Both the "ERROR n" and "Got error: n:" forms give the number; output without one gives
		/// null.
		/// </summary>
		[Theory]
		[InlineData("ERROR 1045 (28000): Access denied for user 'u'@'localhost' (using password: YES)", 1045)]
		[InlineData("mysqldump: Got error: 1049: \"Unknown database 'x'\" when selecting the database", 1049)]
		[InlineData("ERROR 2002 (HY000): Can't connect to local server through socket", 2002)]
		[InlineData("mysqldump: unknown variable 'source-data=2'", null)]
		public void ToolErrors_GiveTheServersErrorNumber(string output, int? expected)
		{
			Assert.Equal(expected, MySqlCliConnectionHandler.ParseErrorCode(output));
		}

		/// <summary>
		/// Blank index lines are skipped. The start file is included and the end file left out; a
		/// start missing from the index gives nothing.
		/// </summary>
		[Theory]
		[InlineData(null, null, "000001,000002,000003")]
		[InlineData("./binlog.000002", null, "000002,000003")]
		[InlineData("./binlog.000001", "./binlog.000003", "000001,000002")]
		[InlineData("./binlog.000009", null, "")]
		public void BinaryLogs_AreTakenFromTheIndex_FromTheStartOneToBeforeTheEndOne(string start, string end, string expected)
		{
			var index = Path.GetTempFileName();
			try
			{
				File.WriteAllLines(index, new[] { "./binlog.000001", "", "./binlog.000002", "./binlog.000003" });
				var info = new BinLogData.BinLogInfo(new BinLogData.VarData<BinLogData.LogBin>(BinLogData.LogBin.On, "ON"),
					new BinLogData.VarData<BinLogData.BinLogFormat>(BinLogData.BinLogFormat.Row, "ROW"), "/var/lib/mysql/binlog", index);

				var records = info.EnumerateBinLogs(start, end).ToArray();

				Assert.Equal(expected, string.Join(",", records.Select(r => r.IndexName.Split('.').Last())));
				// Paths are rebuilt from the info's base path and the file's suffix, not from the
				// "./" in the index.
				Assert.All(records, r => Assert.Equal("/var/lib/mysql/binlog." + r.IndexName.Split('.').Last(), r.PathToFile));
				// The number is the suffix after the dot, with leading zeros dropped.
				Assert.Equal(42, BinLogData.GetBinLogNumber("binlog.000042"));
			}
			finally
			{
				File.Delete(index);
			}
		}

		/// <summary>
		/// Both the upper-case table and the indented lower-case one with a trailing row count
		/// parse alike. The header row is dropped, entities are decoded and NULL stays as text.
		/// </summary>
		[Theory]
		[InlineData("<TABLE BORDER=1><TR><TH>Database</TH><TH>n</TH></TR><TR><TD>a&amp;b</TD><TD>NULL</TD></TR><TR><TD>c</TD><TD>2</TD></TR></TABLE>")]
		[InlineData("<table border=\"1\">\n  <tr>\n    <th align=\"center\">datname</th>\n    <th>n</th>\n  </tr>\n  <tr valign=\"top\">\n    <td align=\"left\">a&amp;b</td>\n    <td align=\"left\">NULL</td>\n  </tr>\n  <tr valign=\"top\">\n    <td align=\"left\">c</td>\n    <td align=\"left\">2</td>\n  </tr>\n</table>\n<p>(2 rows)<br />\n</p>")]
		public void QueryResults_AreReadFromTheClientsHtmlTable(string html)
		{
			var rows = CliConnectionHandlerBase.ParseHtmlTable(html);

			Assert.Equal(new[] { "a&b|NULL", "c|2" }, rows.Select(r => string.Join("|", r)));
			// Empty input gives no rows rather than throwing.
			Assert.Empty(CliConnectionHandlerBase.ParseHtmlTable(string.Empty));
		}
	}
}
