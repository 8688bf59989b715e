/*
 * Kinds of database server: undefined, local, Azure or remote SQL Server.
 */
namespace Net.Tortevik.DorneDex.Job.Core
{
    public enum ServerType : byte
    {
        Undefined = 0,
        LocalSqlServer = 1,
        AzureSqlServer = 2,
        RemoteSqlServer = 3
    }
}
