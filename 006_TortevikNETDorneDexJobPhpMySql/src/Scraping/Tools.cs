/*
 * Static helpers for phpMyAdmin connections: testing a login, listing database names, backing up a
 * database to a local file, and normalizing or rewriting endpoint URLs. The connection helpers
 * each build a new MySQLScraper. Listing and export retry once with the FixUrl address when the
 * first attempt throws. ChangePage and GetPage work on the part of the URL before any query
 * string, and FixUrl reduces an address to its phpMyAdmin root folder. When server compression is
 * chosen, BackupDatabase unpacks the downloaded archive and puts the unpacked file at the
 * archive's path.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using NLog;
using Tortevik.NET.DorneDex.Job.PhpMySql.Impl;
using Net.Tortevik.DorneDex.Job.Business.Common.Archive;
using Net.Tortevik.DorneDex.Job.Compression;

namespace Tortevik.NET.DorneDex.Job.PhpMySql.Scraping
{
    public static class Tools
    {
        private static Logger Log => LogManager.GetCurrentClassLogger();

        public static bool TestConnection(PhpMyAdminConnectionInfo connectionInfo, out string error, int? timeout)
        {
            Log.Debug(nameof(TestConnection));
            error = string.Empty;

            bool result;
            try
            {
                MySQLScraper scraper = new MySQLScraper();
                // Success means the database list could be read. The message of any exception is
                // handed back in error.
                scraper.GetDatabases(connectionInfo.Login, connectionInfo.Password, connectionInfo.MyAdminEndPoint);

                result = true;
            }
            catch (Exception exception)
            {
                error = exception.Message;
                result = false;
            }

            Log.Trace("{0}. Return: {1}", nameof(TestConnection), result);

            return result;
        }

        public static IEnumerable<string> GetDatabases(PhpMyAdminConnectionInfo connectionInfo, int timeOut)
        {
            Log.Debug(nameof(GetDatabases));

            IEnumerable<MySqlDatabase> databasesUncoverted;

            try
            {
                databasesUncoverted = new MySQLScraper().GetDatabases(connectionInfo.Login, connectionInfo.Password, connectionInfo.MyAdminEndPoint, false, timeOut);
            }
            catch (Exception exception)
            {
                try
                {
                    databasesUncoverted =
                        new MySQLScraper().GetDatabases(connectionInfo.Login, connectionInfo.Password, FixUrl(connectionInfo.MyAdminEndPoint), false, timeOut);
                }
                catch (Exception anotherException)
                {
                    // When both attempts fail, a single exception names each address with its own
                    // error message.
                    throw new InvalidOperationException(
                        $"{Environment.NewLine}{connectionInfo.MyAdminEndPoint}: {exception.Message} {Environment.NewLine}>> {FixUrl(connectionInfo.MyAdminEndPoint)}: {anotherException.Message}");
                }
            }

            // Only the names are kept; statistics are not requested.
            var databases = databasesUncoverted.Select(db => db.Name).ToList();

            Log.Trace("{0}. Return {1} database.", nameof(GetDatabases), databases.Count);

            return databases;
        }

        public static string BackupDatabase(
            PhpMyAdminConnectionInfo info,
            string database,
            string outputPath,
            int timeout,
            PhpMyAdminBackupOptions phpMyAdminBackupOptions,
            CancellationToken cancellationToken)
        {
            Log.Debug("{0}. DbName: {1}, OutputFileName: {2}.", nameof(BackupDatabase), database, outputPath);

            PhpMyAdminExport(info, database, outputPath, timeout, phpMyAdminBackupOptions, Log);

            if (phpMyAdminBackupOptions.ServerCompression != ServerCompression.None) // if '.zip' case compressed on server
            {
                Log.Trace("{0}. Create temporarry subfolder.", nameof(BackupDatabase));
                // A subfolder with a unique GUID name beside the output file keeps the unpacked
                // files apart from whatever else is in that directory.
                var dir = new FileInfo(outputPath).Directory?.CreateSubdirectory(Guid.NewGuid().ToString());

                if (dir == null)
                    throw new InvalidOperationException("Unzip directory not found.");

                try
                {
                    Log.Trace("{0}. Uncompressing file {1}", nameof(BackupDatabase), outputPath);
                    new XceedArchiverHandler().Uncompress(outputPath, dir.FullName, string.Empty, CompressionPriority.Normal, cancellationToken);
                    Log.Trace("{0}. Uncompressed. Finding .sql file.", nameof(BackupDatabase));

                    // Prefers the first file whose extension contains "sql" (case-sensitive),
                    // otherwise the first file of any kind. An empty archive raises
                    // FileNotFoundException.
                    var file = dir.GetFiles().FirstOrDefault(fileInfo => fileInfo.Extension.Contains("sql"));
                    if (file == null)
                    {
                        file = dir.GetFiles().FirstOrDefault()
                               ?? throw new FileNotFoundException(".sql file not found.");
                    }

                    Log.Trace("{0}. Delete archive.", nameof(outputPath));
                    // The archive is removed before the move because File.Move fails when the
                    // target exists. This lets the unpacked file take the original outputPath.
                    File.Delete(outputPath);

                    Log.Trace("{0}. Move .sql insted zip", nameof(outputPath));
                    File.Move(file.FullName, outputPath);
                }
                finally
                {
                    Log.Trace("{0}. Delete temporary folder.");
                    dir.Delete();
                }
            }

            Log.Trace("{0}. Return: {1}.", nameof(BackupDatabase), outputPath);
            return outputPath;
        }

        private static void PhpMyAdminExport(PhpMyAdminConnectionInfo info, string database, string outputPath, int timeout, PhpMyAdminBackupOptions phpMyAdminBackupOptions, Logger log)
        {
            try
            {
                MySQLScraper scraper = new MySQLScraper();
                // The backup option's compression is cast directly to the exporter's enum, so the
                // two enums must keep matching underlying values.
                scraper.MySQLExporter.ExportAsSQL(info.Login, info.Password, info.MyAdminEndPoint,
                    new Export.SaveOptions(outputPath, (Export.Compression)phpMyAdminBackupOptions.ServerCompression), phpMyAdminBackupOptions, database, timeout);
            }
            catch (Exception exception)
            {
                log.Error(exception, nameof(BackupDatabase));

                // Any failure of the first export is logged, and the export is repeated once
                // against the FixUrl address. A second failure propagates to BackupDatabase.
                var fixedAdress = FixUrl(info.MyAdminEndPoint);
                log.Trace("{0}. Trying to export from {1}.", nameof(BackupDatabase), fixedAdress);

                MySQLScraper secondScraper = new MySQLScraper();
                secondScraper.MySQLExporter.ExportAsSQL(info.Login, info.Password, fixedAdress,
                    new Export.SaveOptions(outputPath, (Export.Compression) phpMyAdminBackupOptions.ServerCompression), phpMyAdminBackupOptions, database, timeout);
            }
        }

        /// <summary>
        /// True only when the file has at least two bytes and they are 31 then 139; shorter files
        /// give false.
        /// </summary>
        private static bool IsGZipFile(string filePath)
        {
            using (FileStream fs = File.OpenRead(filePath))
            {
                byte[] startBytes = new byte[2];
                if (fs.Read(startBytes, 0, startBytes.Length) == startBytes.Length)
                {
                    if (startBytes[0] == 31 && startBytes[1] == 139)
                    {
                        return true;
                    }
                } 
                
                return false;
            }
        }

        public static string FixUrl(string url)
        {
            // Null or empty input is returned unchanged; other input is trimmed first.
            if (string.IsNullOrEmpty(url)) 
                return url;

            var invariant = CultureInfo.InvariantCulture;
            url = url.Trim();

            // Removes one trailing "/" plus an index page name, ignoring case, and stops at the
            // first name in Extensions.GetIndexPages that matches.
            foreach (string indexPage in Extensions.GetIndexPages())
            {
                var indexPageEx = $"/{indexPage}";
                if (!url.EndsWith(indexPageEx, StringComparison.InvariantCultureIgnoreCase)) 
                    continue;

                var indexOfInc = url.LastIndexOf(indexPageEx, StringComparison.InvariantCultureIgnoreCase);
                url = url.Remove(indexOfInc);

                break;
            }

            //Удалим все что после phpmyadmin.
            if (url.IndexOf("/phpMyAdmin/", StringComparison.OrdinalIgnoreCase) >= 0 && !url.EndsWith("/phpMyAdmin/", true, invariant))
            {
                // This match ignores case, like the EndsWith checks around it.
                var indexOf = url.IndexOf("/phpMyAdmin/", StringComparison.OrdinalIgnoreCase) + "/phpMyAdmin/".Length;
                if (indexOf < url.Length) 
                    url = url.Remove(indexOf);
            }

            if (!url.EndsWith("/phpMyAdmin/", true, invariant))
            {
                if (url.EndsWith("/phpMyAdmin", true, invariant) || url.EndsWith("phpMyAdmin", true, invariant))
                    url += "/";
                else if (url.EndsWith("/", true, invariant))
                    url += "phpMyAdmin/";
                else
                    url += "/phpMyAdmin/";
            }

            return url;
        }

        public static string GetPage(string url)
        {
            //Если есть что то после "?", то его отсекаем
            var parts = url.Split(new[] { '?' }, StringSplitOptions.RemoveEmptyEntries);
            url = parts.Length > 0 ? parts[0] : url;

            parts = url.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            return parts.LastOrDefault();
        }

        public static string ChangePage(string url, string page)
        {
            var parts = url.Split(new[] { '?' }, StringSplitOptions.RemoveEmptyEntries);
            url = parts.Length > 0 ? parts[0] : url;

            if (url.EndsWith("/"))
                url = url + page;
            else
            {
                if (url.EndsWith(".php", StringComparison.OrdinalIgnoreCase))
                {
                    var inx = url.LastIndexOf("/", StringComparison.Ordinal);
                    // A .php name with no slash before it is kept rather than replaced, so
                    // "index.php" becomes "index.php/import.php".
                    if (inx > 0)
                        url = url.Remove(inx + 1) + page;
                    else
                        url = url + "/" + page;
                }
                else
                    url = url + "/" + page;
            }

            // Only the text between the first and second '?' is put back. Anything after a second
            // '?' is lost.
            if (parts.Length > 1)
                url += "?" + parts[1];

            return url;
        }
    }
}
