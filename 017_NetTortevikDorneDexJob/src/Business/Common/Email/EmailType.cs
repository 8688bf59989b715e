namespace Net.Tortevik.DorneDex.Job.Business.Common.Email
{
    /// <summary>
    /// Byte values are stored; keep them fixed.
    /// </summary>
    public enum EmailType : byte
    {
        Automatic = 0,
        GMail = 1,
        Custom = 2
    }
}
