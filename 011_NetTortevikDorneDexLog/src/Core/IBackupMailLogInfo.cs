/*
 * Settings for backup mail notices: on/off, SMTP details, service name and failure rule.
 */
namespace Net.Tortevik.DorneDex.Log.Core
{
    public interface IBackupMailLogInfo
    {
        bool Enabled { get; set; }
        ISmtpInfo SmtpInfo { get; set; }
        string ServiceName { get; set; }
        IFailureMailCondition FailureMailCondition { get; set; }
    }
}
