/*
 * Logs in to a phpMyAdmin instance and reads its list of databases, optionally with each
 * database's collation and table count. The overloads chain down to the five-argument form. That
 * form gets a token and a Scraper from TokenHelper, requests server_databases.php with the token,
 * and turns each row of the databases table into a MySqlDatabase. When that table is missing, the
 * page's error text is thrown as a WebException. The class also holds one MySQLExporter, which
 * Tools uses for exports.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Tortevik.NET.DorneDex.Job.PhpMySql.Scraping.Export;

namespace Tortevik.NET.DorneDex.Job.PhpMySql.Scraping
{
	public class MySQLScraper
	{
        public IEnumerable<MySqlDatabase> GetDatabases(string user, string password, string url)
        {
            return GetDatabases(user, password, url, false);
        }

        public IEnumerable<MySqlDatabase> GetDatabases(string user, string password, string url, bool withStatistics)
        {
            return GetDatabases(user, password, url, withStatistics, null);
        }

        public IEnumerable<MySqlDatabase> GetDatabases(string user, string password, string url, bool withStatistics, int? timeOut)
		{
            Logger.Debug("{0}. Url: \"{1}\"; WithStatistics: \"{2}\"", nameof(GetDatabases), url, withStatistics);

            Scraper scraper;
            // GetToken creates the Scraper used for the login, and that same instance is used for
            // the listing request below.
            var token = Token.TokenHelper.GetToken(user, password, url, out scraper, timeOut);

            url = Tools.ChangePage(url, "server_databases.php");

            var result = scraper.Get(url, "token=" + token + "&dbstats=" + (withStatistics ? 1 : 0), timeOut);

            // A null result is treated as failure, and the page is then searched for an error div
            // to explain it.
            var dbsets = result.GetTableByAttrVal("id", "tabledatabases", true);

            if (dbsets == null)
            {
                //Get error message of database access
                var errorMessage = result.GetTagTextByAttrVal("div", "class", "error");
                if (string.IsNullOrEmpty(errorMessage))
                    errorMessage = "Cannot read databases. Unknown error";

                throw new WebException(errorMessage);
            }

            // Один неучтенный ряд в конце и ряд с итогом в конце
            var resList = new List<MySqlDatabase>((dbsets.Length - 2) >= 0 ? dbsets.Length - 2 : 0);
            Logger.Trace("{0}. Result.Capacity: \"{1}\"", nameof(GetDatabases), resList.Capacity);

            foreach (var rec in dbsets)
            {
                if (Logger.IsTraceEnabled)
                {
                    var tmp = string.Join("; ", rec);
                    Logger.Trace("{0}. DbRecs: \"{1}\"", nameof(GetDatabases), tmp);
                }

                if (rec.Length == 0)
                    continue;

                // первый item может быть объединен с пиктограммой экспорта
                var objectName = string.Empty;
                // The name is the first non-empty cell. If every cell is empty, the database is
                // created with an empty name.
                foreach (var t in rec)
                {
                    if (!string.IsNullOrEmpty(t))
                    {
                        objectName = t;
                        break;
                    }
                }

                Logger.Trace("{0}. ObjectName: \"{1}\"", nameof(GetDatabases), objectName);

                var mdb = new MySqlDatabase(objectName);
                resList.Add(mdb);

                if (withStatistics)
                {
                    var cdbStatistics = new MySQLDatabaseStatistics();

                    // Statistics come from fixed positions, whichever cell held the name: cell 1
                    // is the collation and cell 2 the table count. A count that does not parse as
                    // a number becomes 0.
                    if (rec.Length > 1)
                        cdbStatistics.DefaultCollocationName = rec[1];

                    if (rec.Length > 2)
                    {
                        int tmp;
                        int.TryParse(rec[2], out tmp);
                        cdbStatistics.TablesCount = tmp;
                    }

                    mdb.Statistics = cdbStatistics;
                }
            }

            Logger.Debug("{0}. Return Result.Count: \"{1}\"", nameof(GetDatabases), resList.Count);

            return resList;
		}

        /// <summary>
        /// The logger is looked up on every access rather than stored.
        /// </summary>
        private static Logger Logger => LogManager.GetCurrentClassLogger();

        public Export.MySQLExporter MySQLExporter { get; } = new MySQLExporter();

    }
}
