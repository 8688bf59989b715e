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
        // Gmail over OAuth, which the desktop's provider sign-in saves (first, so that the job's
        // XML names it so: XdSerializer reads names ignoring case, and "Gmail" would be GMail).
        GmailOAuth = 3,
        // The names the service's mail code uses for the same kinds (its OAuth handler's Gmail).
        DorneDex = Automatic,
        Gmail = GmailOAuth,
        SmtpCustom = Custom
    }
}
