/*
 * Mail notification settings: separate success and failure mail targets, the backup types that
 * send success mail, a failure condition, and an alert for runs that take too long.
 * NotificationEnabled answers for each backup type and outcome; CustomEmailClient is a plain
 * yes-or-no query.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Net.Tortevik.DorneDex.Job.Business.Common;

namespace Net.Tortevik.DorneDex.Job.Business.Interface
{
    public interface IEmailInfo : INotifyPropertyChanged
    {
        bool Enabled { get; set; }
        ISmtpInfo SuccessMail { get; set; }
        ICollection<IDbBackupType> SuccessBackupTypes { get; set; }
        ISmtpInfo FailureMail { get; set; }
        [Obsolete]
        ICollection<IDbBackupType> FailureBackupTypes { get; set; }
        IFailureMailCondition FailureMailCondition { get; set; }

        IJobRunsTooLongAlertSettings JobRunsTooLongAlertSettings { get; set; }

        bool NotificationEnabled(IDbBackupType backupType, bool isSuccess);
        bool CustomEmailClient();
    }
}
