namespace Net.Tortevik.DorneDex.Job.Business.Interface
{
    /// <summary>
    /// The kind of server a backup was taken from; each DBMS family has its own implementation
    /// (DbSqlServerType for SQL Server) that callers cast to.
    /// </summary>
    public interface IDbServerType
    {
    }
}
