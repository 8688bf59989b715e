/*
 * Base job fields that IJobInfo extends: a JobId and a Guid, name, type, service version and an
 * integer version, temp folder, a nullable web-log publishing flag and email settings. Credentials
 * come from GetJobCredentials.
 */
using System;
using System.ComponentModel;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Job.Business.Common.Job;
using Net.Tortevik.DorneDex.Job.Business.Interface;

namespace Net.Tortevik.DorneDex.Job.Core.Base
{
    public interface IBaseJobInfo : INotifyPropertyChanged
    {
        JobId Id { get; set; }
        Guid Oid { get; set; }
        string Name { get; set; }
        JobType JobType { get; set; }
        Version ServiceVersion { get; set; }
        int Version { get; set; }
        string TempFolder { get; set; }

        JobCredentials GetJobCredentials();

        bool? IsPublishWebLog { get; set; }

        IEmailInfo EmailInfo { get; set; }
    }
}
