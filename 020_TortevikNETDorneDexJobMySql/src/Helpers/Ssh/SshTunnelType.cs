/*
 * Selects which tunnel the factory builds; unrecognized values fall back to Rebex.
 */
namespace Tortevik.NET.DorneDex.Job.MySql.Helpers.Ssh
{
    public enum SshTunnelType : byte
    {
        Rebex = 0,
        Plink = 1
    }
}
