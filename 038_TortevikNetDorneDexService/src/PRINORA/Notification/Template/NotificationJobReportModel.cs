/*
 * Defines the data for a job report notification. Every property is tagged with
 * CustomWebhookPlaceholderAttribute and a placeholder name. This includes a list of error lines,
 * each with its own tagged time and text. Apart from the success flag and the error list, all
 * values are held as preformatted strings.
 */
using System.Collections.Generic;

namespace Tortevik.Net.DorneDex.Service.PRINORA.Notification.Template
{
    /// <summary>
    /// Only properties can carry this attribute, at most once each, and overriding properties do
    /// not inherit it.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Property, AllowMultiple = false, Inherited = false)]
    public sealed class CustomWebhookPlaceholderAttribute : System.Attribute
    {
        /// <summary>
        /// The name is stored exactly as given; no check is made for null, empty or duplicate
        /// names.
        /// </summary>
        public CustomWebhookPlaceholderAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public class NotificationJobReportModel
    {
        [CustomWebhookPlaceholder("is_success")]
        public bool IsSuccess { get; set; }

        [CustomWebhookPlaceholder("job_type_label")]
        public string JobTypeLabel { get; set; }

        [CustomWebhookPlaceholder("job_name")]
        public string JobName { get; set; }

        [CustomWebhookPlaceholder("server")]
        public string Server { get; set; }

        [CustomWebhookPlaceholder("started_at")]
        public string StartedAt { get; set; }

        [CustomWebhookPlaceholder("finished_at")]
        public string FinishedAt { get; set; }

        [CustomWebhookPlaceholder("time_zone_label")]
        public string TimeZoneLabel { get; set; }

        [CustomWebhookPlaceholder("backup_type")]
        public string BackupType { get; set; }

        [CustomWebhookPlaceholder("archive_size")]
        public string ArchiveSize { get; set; }

        [CustomWebhookPlaceholder("next_start_at")]
        public string NextStartAt { get; set; }

        [CustomWebhookPlaceholder("next_backup_type")]
        public string NextBackupType { get; set; }

        [CustomWebhookPlaceholder("objects_summary")]
        public string ObjectsSummary { get; set; }

        [CustomWebhookPlaceholder("first_error")]
        public string FirstError { get; set; }

        /// <summary>
        /// Starts as an empty list, so a report without errors has zero lines rather than null.
        /// </summary>
        [CustomWebhookPlaceholder("error_lines")]
        public List<NotificationJobReportErrorLineModel> ErrorLines { get; set; } = new List<NotificationJobReportErrorLineModel>();
    }

    /// <summary>
    /// One entry of ErrorLines. Its placeholders apply per list item rather than to the report as a
    /// whole.
    /// </summary>
    public class NotificationJobReportErrorLineModel
    {
        [CustomWebhookPlaceholder("error_time")]
        public string Time { get; set; }

        [CustomWebhookPlaceholder("error_text")]
        public string Text { get; set; }
    }
}
