namespace Net.Tortevik.DorneDex.Job.Business.Common.Email
{
    /// <summary>
    /// Byte values are stored; keep them fixed.
    /// </summary>
    public enum EmailType : byte
    {
        Automatic = 0,
        GMail = 1,
        Custom = 2,
        // The names the service's mail code uses for the same kinds, and Gmail over OAuth (the
        // OAuth handler's Gmail, which the desktop's provider sign-in saves).
        DorneDex = Automatic,
        Gmail = GmailOAuth,
        SmtpCustom = Custom,
        GmailOAuth = 3
    }
}
