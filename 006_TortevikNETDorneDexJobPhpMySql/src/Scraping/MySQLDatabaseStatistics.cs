/*
 * Collation name and table count for one database, filled from the database listing.
 */
namespace Tortevik.NET.DorneDex.Job.PhpMySql.Scraping
{
    public class MySQLDatabaseStatistics
    {
        public string DefaultCollocationName { get; internal set; }
        public int TablesCount { get; internal set; }
    }
}
