/*
 * Downloads a database export in SQL form from a phpMyAdmin site and writes it to a local file.
 * ExportAsSQL first gets a token from TokenHelper, together with the Scraper it hands back. GetUrl
 * then builds a form body from the token, the chosen compression and the attributed properties of
 * PhpMyAdminBackupOptions. The body is posted to export.php through that same Scraper, so the
 * token call has to come first. The response stream is copied to SaveOptions.Path in fixed-size
 * chunks.
 */
using System;
using System.IO;
using Tortevik.NET.DorneDex.Job.PhpMySql.Impl;
using Tortevik.NET.DorneDex.Job.PhpMySql.Scraping.Export.ExportOptions;
using Tortevik.NET.DorneDex.Job.PhpMySql.Scraping.Exceptions;
using Tortevik.NET.DorneDex.Job.PhpMySql.Scraping.Export.Attributes;
using Tortevik.NET.DorneDex.Job.PhpMySql.Scraping.Token;

namespace Tortevik.NET.DorneDex.Job.PhpMySql.Scraping.Export
{
    /// <summary>
    /// Holds where the export is written and how it is compressed. Both values are fixed at
    /// construction because the setters are private.
    /// </summary>
    public class SaveOptions
    {
        /// <summary>
        /// Uses Compression.BZipped when no compression is given.
        /// </summary>
        public SaveOptions(string path)
            : this(path, Compression.BZipped)
        {

        }
        public SaveOptions(string path, Compression compression)
        {
            Path = path;
            Compression = compression;
        }
        public string Path { get; private set; }
        public Compression Compression { get; private set; }
    }

    public class MySQLExporter
    {
        /// <summary>
        /// Each member carries the string from its PhpMyAdminParamName attribute. Only SQL is used
        /// by the code here, where it is passed to GetUrl as the what argument.
        /// </summary>
        private enum What
        {
            [PhpMyAdminParamName("codegen")]
            Codegen,
            [PhpMyAdminParamName("csv")]
            CSV,
            [PhpMyAdminParamName("excel")]
            MSExcel,
            [PhpMyAdminParamName("htmlword")]
            MSWord2000,
            [PhpMyAdminParamName("latex")]
            Latex,
            [PhpMyAdminParamName("mediawiki")]
            MediaWiki,
            [PhpMyAdminParamName("ods")]
            OpenDocumentSpreadsheet,
            [PhpMyAdminParamName("odt")]
            OpenDocumentText,
            [PhpMyAdminParamName("pdf")]
            PDF,
            [PhpMyAdminParamName("php_array")]
            PhpArray,
            [PhpMyAdminParamName("sql")]
            SQL,
            [PhpMyAdminParamName("texytext")]
            TexyText,
            [PhpMyAdminParamName("xls")]
            Excel97_2003XLSWorkbook,
            [PhpMyAdminParamName("xlsx")]
            Excel2007XLSXWorkbook,
            [PhpMyAdminParamName("yaml")]
            YAML
        }

        public void ExportAsSQL(string user, string password, string url, SaveOptions saveOptions
            , PhpMyAdminBackupOptions exportOptions, string dataBaseName, int timeout)
        {
            Scraper scraper;

            // GetToken also returns a Scraper through its out parameter, and the post below goes
            // through that same instance.
            var token = TokenHelper.GetToken(user, password, url, out scraper, timeout);
            var postData = GetUrl(token, exportOptions.CharSet, What.SQL, saveOptions.Compression, exportOptions, dataBaseName);
            var postUrl = Tools.ChangePage(url, "export.php");
            // This call sits outside the try, so failures from the request itself reach the caller
            // without the Write file exception wrapper.
            var stream = scraper.GetAsStream(postUrl, postData, timeout);
            try
            {
                if (stream.Stream == null)
                {
                    throw new NoDataReceivedException();
                }

                var fileInfo = new FileInfo(saveOptions.Path);
                // OpenWrite does not truncate an existing file, so deleting it first stops the
                // tail of an older, longer file from surviving after the new data.
                if (fileInfo.Exists)
                {
                    fileInfo.Delete();
                }

                // The buffer is 2,097,152 bytes, which is 2 MiB per read. The loop ends when Read
                // returns 0 at end of stream, and only the size bytes actually read are written.
                var buffer = new byte[2097152];
                using (var fileStream = fileInfo.OpenWrite())
                {
                    int size;
                    while ((size = stream.Stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        fileStream.Write(buffer, 0, size);
                    }
                }
            }
            catch (ExportFatalErrorException)
            {
                // These two exception types pass through unchanged, while any other failure, file
                // I/O errors included, is wrapped with the message Write file exception.
                throw;
            }
            catch (NoDataReceivedException)
            {
                throw;
            }
            catch (Exception exception)
            {
                throw new Exception("Write file exception", exception);
            }
        }

        /// <summary>
        /// Builds the form body. The database name is inserted without escaping, and
        /// charset_of_file is sent once, with the chosen charset.
        /// </summary>
        private static string GetUrl(string token, FileCharSet charSet, What what, Compression compression, PhpMyAdminBackupOptions exportOptions, string databaseName)
        {
            // The fixed part always asks for a server-type quick export sent as a file. Only the
            // token, charset name, database name, format and compression vary between calls.
            var query = new System.Text.StringBuilder(string.Format("token={0}&export_type=server&charset_of_file={1}"
                                                                      + "&db_select%5B%5D={2}&codegen_data=&codegen_format=0&what={3}&compression={4}&asfile=sendit&codegen_structure_or_data=data&export_method=quick&quick_or_custom=custom&output_format=sendit",
                                                                      token, 
                                                                      charSet.GetName(),
                                                                      databaseName,
                                                                      what.GetParamName(),
                                                                      compression.GetParamName()));
            // Reflects over the runtime type of exportOptions, so properties declared on a
            // subclass are included too. Properties without PhpMyAdminParamName are skipped.
            foreach (var property in exportOptions.GetType().GetProperties())
            {
                var attributes = (PhpMyAdminParamNameAttribute[])property.GetCustomAttributes(typeof(PhpMyAdminParamNameAttribute), false);
                if (attributes.Length == 0)
                {
                    continue;
                }

                string value;
                // A false bool adds nothing at all, while a true one is sent with the value
                // something. For example, a true property tagged p appends &p=something.
                if (property.PropertyType == typeof(bool))
                {
                    if (!(bool)property.GetValue(exportOptions, null))
                    {
                        continue;
                    }
                    value = "something";
                }
                else if (property.PropertyType.IsEnum)
                {
                    // Enum values go through GetParamName, the same conversion used for what and
                    // compression above.
                    value = ((Enum)property.GetValue(exportOptions, null)).GetParamName();
                }
                else
                {
                    value = property.GetValue(exportOptions, null).ToString();
                }

                // A property tagged with several attributes repeats the same value under each
                // name.
                foreach (var attribute in attributes)
                {
                    query.AppendFormat("&{0}={1}", attribute.ParamName, value);
                }
            }
            return query.ToString();
        }

    }
}
