/*
 * Alert settings for a job that runs too long: off by default, with a 60-minute timeout. The
 * constructor assigns both defaults, so a new instance, or one whose attributes are absent, starts
 * from them. The XmlDefaultValue markers use the same constants, Timeout_default by name with its
 * declaring type.
 */
using System;
using Net.Tortevik.BackupCore.XSerialization;
using Net.Tortevik.DorneDex.Job.Business.Interface;

namespace Net.Tortevik.DorneDex.Job.Business.Common.Email
{
    public class JobRunsTooLongAlertSettings : IJobRunsTooLongAlertSettings
    {
        public const bool Enabled_default = false;
        public static readonly TimeSpan Timeout_default = TimeSpan.FromMinutes(60); // 1 hour;

        public JobRunsTooLongAlertSettings()
        {
            Enabled = Enabled_default;
            Timeout = Timeout_default;
        }

        [System.Xml.Serialization.XmlAttribute("Enabled")]
        [XmlDefaultValue(Enabled_default)]
        public bool Enabled { get; set; }

        [System.Xml.Serialization.XmlAttribute("Timeout")]
        [XmlDefaultValue(nameof(Timeout_default), SourceType = typeof(JobRunsTooLongAlertSettings))]
        public TimeSpan Timeout { get; set; }
    }
}
