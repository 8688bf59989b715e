/*
 * Carries mail-log settings for a backup: an on flag, SMTP details, a service name and a
 * condition. The three-argument constructor sets all but FailureMailCondition, which stays null.
 */
namespace Net.Tortevik.DorneDex.Log.Core
{
    public class BackupMailLogInfo : IBackupMailLogInfo
    {
        public BackupMailLogInfo()
        {
        }

        public BackupMailLogInfo(bool enabled,ISmtpInfo smtpInfo, string serviceName) :this()
        {
            this.Enabled = enabled;
            this.SmtpInfo = smtpInfo;
            this.ServiceName = serviceName;
        }

        public bool Enabled { get; set; }

        public ISmtpInfo SmtpInfo { get; set; }
        
        public string ServiceName { get; set; }

        public IFailureMailCondition FailureMailCondition { get; set; }
    }
}
