/*
 * Lists the tunnel implementations SshTunelFactory can create, stored as a byte.
 */
namespace Tortevik.NET.DorneDex.Job.MySql.Helpers.Ssh
{
    public enum SshTunelType : byte
    {
        Rebex,
        Plink
    }
}
