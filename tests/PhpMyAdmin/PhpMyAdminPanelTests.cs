using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using Tortevik.NET.DorneDex.Job.PhpMySql.Impl;
using Tortevik.NET.DorneDex.Job.PhpMySql.Scraping;
using Tortevik.NET.DorneDex.Job.PhpMySql.Scraping.Script;
using Tortevik.NET.DorneDex.Job.PhpMySql.Scraping.Token;
using Xunit;

namespace Tests.PhpMyAdmin
{
	/// <summary>
	/// The job's way into a panel (log in, read the token, list the databases with their
	/// statistics) against a small phpMyAdmin 3 style panel served on loopback.
	/// </summary>
	public class PhpMyAdminPanelTests
	{
		[Fact]
		public void ScraperLogsInAndListsTheDatabases()
		{
			var port = LocalPorts.FreePort();

			var prefix = $"http://127.0.0.1:{port}/pma/";
			using (var listener = new HttpListener())
			{
				listener.Prefixes.Add(prefix);
				listener.Start();
				var serving = Task.Run(() =>
				{
					// Serves exactly two requests, the token page and the database list; the
					// scraper is expected to need no more.
					for (var i = 0; i < 2; i++)
					{
						var context = listener.GetContext();
						var basic = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("root:secret"));
						string body;
						if (context.Request.Headers["Authorization"] != basic)
						{
							body = "<div class=\"error\">Access denied</div>";
						}
						else if (context.Request.Url.AbsolutePath.EndsWith("/index.php"))
						{
							body = "<script>var token = 'f00d';</script>";
						}
						else
						{
							var form = new StreamReader(context.Request.InputStream).ReadToEnd();
							// The form must be exactly token=f00d&dbstats=1. The two rows differ
							// in shape: the name sits in a link in one and after a checkbox cell
							// in the other. Both names come back only if the scraper finds the
							// name in either layout, and only the first row has statistics.
							body = form == "token=f00d&dbstats=1"
								? "<table id=\"tabledatabases\"><tr><td><a href=\"#\">shop</a></td><td>utf8_general_ci</td><td>12</td></tr>"
									+ "<tr><td><input type=\"checkbox\" /></td><td>blog</td></tr></table>"
								: "<div class=\"error\">Bad token</div>";
						}

						var bytes = Encoding.UTF8.GetBytes(body);
						context.Response.OutputStream.Write(bytes, 0, bytes.Length);
						context.Response.Close();
					}
				});

				var databases = new MySQLScraper().GetDatabases("root", "secret", prefix, true, 10000).ToArray();
				// Lets the serving task finish its second answer, for up to ten seconds, before
				// the listener is disposed.
				serving.Wait(TimeSpan.FromSeconds(10));

				Assert.Equal(new[] { "shop", "blog" }, databases.Select(d => d.Name));
				Assert.Equal("utf8_general_ci", databases[0].Statistics.DefaultCollocationName);
				Assert.Equal(12, databases[0].Statistics.TablesCount);
			}
		}

		[Fact]
		public void ScraperLogsInWithAPasswordThatHoldsFormCharacters()
		{
			var prefix = $"http://127.0.0.1:{LocalPorts.FreePort()}/pma/";
			using (var listener = new HttpListener())
			{
				listener.Prefixes.Add(prefix);
				listener.Start();
				// Shared with the serving loop: it is set by the request that carries pma_password
				// and kept for the later requests, which carry only the token or nothing.
				var loggedIn = false;
				Task.Run(() =>
				{
					while (listener.IsListening)
					{
						var context = listener.GetContext();
						var form = HttpUtility.ParseQueryString(new StreamReader(context.Request.InputStream).ReadToEnd());
						if (form["pma_password"] != null)
						{
							// ParseQueryString decodes the body, so p&s=s+% matches only if the
							// client form-encoded &, =, + and % instead of sending them raw.
							loggedIn = form["pma_username"] == "root" && form["pma_password"] == "p&s=s+%";
						}

						var body = !loggedIn ? "<div class=\"error\">Access denied</div>"
							: form["token"] == "f00d" ? "<table id=\"tabledatabases\"><tr><td>shop</td></tr></table>"
							: "<script>var token = 'f00d';</script>";
						var bytes = Encoding.UTF8.GetBytes(body);
						context.Response.OutputStream.Write(bytes, 0, bytes.Length);
						context.Response.Close();
					}
				});

				var databases = new MySQLScraper().GetDatabases("root", "p&s=s+%", prefix, false, 10000).ToArray();

				Assert.Equal(new[] { "shop" }, databases.Select(d => d.Name));
			}
		}

		[Fact]
		public void ImportIntoADatabaseReportsThePanelsAnswer()
		{
			var prefix = $"http://127.0.0.1:{LocalPorts.FreePort()}/pma/";
			var file = Path.GetTempFileName();
			File.WriteAllText(file, "INSERT INTO t VALUES ('a&b');");
			using (var listener = new HttpListener())
			{
				listener.Prefixes.Add(prefix);
				listener.Start();
				Task.Run(() =>
				{
					while (listener.IsListening)
					{
						var context = listener.GetContext();
						var form = HttpUtility.ParseQueryString(new StreamReader(context.Request.InputStream).ReadToEnd());
						// Any index.php request gets the token. The import succeeds only when the
						// token, db and the SQL text all arrive intact, and the & in the SQL also
						// needs form encoding. Anything else gets a #1046 error.
						var body = context.Request.Url.AbsolutePath.EndsWith("/index.php") ? "<script>var token = 'f00d';</script>"
							: form["token"] == "f00d" && form["db"] == "shop" && form["sql_query"] == "INSERT INTO t VALUES ('a&b');"
								? "<div class=\"success\">Import has been successfully finished, 1 queries executed.</div>"
								: "<div class=\"error\">#1046 - No database selected</div>";
						var bytes = Encoding.UTF8.GetBytes(body);
						context.Response.OutputStream.Write(bytes, 0, bytes.Length);
						context.Response.Close();
					}
				});

				var token = new PhpMyAdminToken(new PhpMyAdminConnectionInfo { MyAdminEndPoint = prefix, Login = "root", Password = "secret" });

				Assert.True(ScriptExecutorHelper.Import(token, "shop", file));
				// The same file into blog gets the error div, which must come back as false.
				Assert.False(ScriptExecutorHelper.Import(token, "blog", file));
			}

			File.Delete(file);
		}
	}
}
