/*
 * Holds a job's email notification settings: a master switch, separate success and failure mail
 * settings each with the backup types they cover, a failure condition, a per-type check, and a
 * custom-client test.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace Net.Tortevik.DorneDex.Job.Core
{
    public interface IEmailInfo : INotifyPropertyChanged
    {
        bool Enabled { get; set; }

        ISmtpInfo SuccessMail { get; set; }

        ICollection<IDbBackupType> SuccessBackupTypes { get; set; }

        ISmtpInfo FailureMail { get; set; }

        ICollection<IDbBackupType> FailureBackupTypes { get; set; }

        IFailureMailCondition FailureMailCondition { get; set; }

        bool NotificationEnabled(IDbBackupType backupType, bool isSuccess);

        bool CustomEmailClient();
    }
}
