/*
 * Holds two shared integer constants: a timeout value and a token expiration time.
 */
namespace Tortevik.NET.DorneDex.Job.PhpMySql.Def
{
    public static class PhpMyAdminDef
    {
        public const int Timeout = 60000;
        public const int TokenExpirationTimeSec = 300;
    }
}
