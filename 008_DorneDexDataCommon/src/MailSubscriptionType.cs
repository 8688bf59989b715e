namespace DorneDex.Data.Common;

/// <summary>
/// Defines available Mail Subscription types.
/// </summary>
public enum MailSubscriptionType
{
    /// <summary>
    /// Not specified
    /// </summary>
    None = 0,

    /// <summary>
    /// Receive all emails
    /// </summary>
    AllEmails = 1,

    /// <summary>
    /// Receive Backup success mails.
    /// </summary>
    BackupSuccess = 101,

    /// <summary>
    /// Receive Backup failure mails.
    /// </summary>
    BackupFailure = 102,

    /// <summary>
    /// Not implemented
    /// </summary>
    AllAgentMonitoring = 2,

    /// <summary>
    /// Not implemented
    /// </summary>
    AgentMonitoringOnline = 201,

    /// <summary>
    /// Not implemented
    /// </summary>
    AgentMonitoringOffline = 202,

    /// <summary>
    /// Not implemented
    /// </summary>
    AllBackupDone = 3,

    /// <summary>
    /// Receive reports every sunday
    /// </summary>
    WeeklyReports = 301,

    /// <summary>
    /// Receive monitoring status reports
    /// </summary>
    Monitoring = 302,

    /// <summary>
    /// Receive reports every day
    /// </summary>
    DailyReports = 303,

    /// <summary>
    /// Not Implemented.
    /// </summary>
    AllBillingEmails = 4,

    /// <summary>
    /// Plan Plan should be upgarded soon.
    /// </summary>
    TrialEndedOrEnding = 401,

    /// <summary>
    /// Not Implemented
    /// </summary>
    Engagement = 1000,
}
