namespace Net.Tortevik.DorneDex.Network.SSH
{
    /// <summary>
    /// Which SSH client carries a job's SSH tunnel (kept in the agent settings state; the service
    /// takes Ssh2Csharp when no state is stored).
    /// </summary>
    public enum SshTunnelType : byte
    {
        Rebex = 0,
        Plink = 1,
        Ssh2Csharp = 2
    }
}
