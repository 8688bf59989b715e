/*
 * The kinds of database backup, each stored in one byte.
 */
namespace Tortevik.SqlServerMeta
{
    public enum BackupType : byte
    {
        Unknown = 0,
        Full = 1,
        Diff = 2,
        TranLog = 3,
        Inc = 5
    }
}
