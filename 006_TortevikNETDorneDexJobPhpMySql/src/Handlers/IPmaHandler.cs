/*
 * Describes one phpMyAdmin handler. It authenticates with a login, password and MySQL instance
 * name, then lists databases, runs scripts, reports short and long versions, exports a database
 * backup, uploads a compressed file and reads the upload limit. Its Token property exposes the
 * PhpMyAdminToken carrying the endpoint, token string and scraper that the helper classes take as
 * input.
 */
using Tortevik.NET.DorneDex.Job.PhpMySql.Handlers.Token;
using Tortevik.NET.DorneDex.Job.PhpMySql.Impl;
using Tortevik.NET.DorneDex.Job.PhpMySql.Scraping.Export;
using System.Threading;
using System.Xml.Linq;
using System.IO;

namespace Tortevik.NET.DorneDex.Job.PhpMySql.Handlers
{
    internal interface IPmaHandler
    {
        void Authenticate(string login, string password, string mySqlInstanceName, CancellationToken cancellationToken);

        PhpMyAdminToken Token { get; }

        int InstanseIndex { get; }

        string[] GetDatabases(CancellationToken cancellationToken);

        void ExecuteScript(string script, CancellationToken cancellationToken);

        System.Version GetShortVersion(CancellationToken cancellationToken);

        XElement GetLongVersion(CancellationToken cancellationToken);

        void ExportBackup(string dbName, ExportOption exportOption, PhpMyAdminBackupOptions phpMyAdminBackupOptions, CancellationToken cancellationToken);

        void UploadZip(FileInfo commpressedFile, CancellationToken cancellationToken);

        long GetUploadLimit(CancellationToken cancellationToken);

        string VersionRange();
    }
}
