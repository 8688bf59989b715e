/*
 * Serializable request for local backup files of a job, with an optional backup id.
 */
using System;
using System.Runtime.Serialization;

using Net.Tortevik.Client.Common.SyncToGlobalDB;

namespace Net.Tortevik.DorneDex.Log.Routines
{
    /// <summary>
    /// The true argument makes any use of this type an error rather than a warning.
    /// </summary>
    [DataContract]
    [Obsolete("Use tuple", true)]
    public class LocalBackupFilesRequest
    {
        [DataMember]
        public JobId JobId { get; set; }


        [DataMember]
        public long? BackupId { get; set; }


        /// <summary>
        /// Yields text such as "JobId: &lt;JobId text&gt;; BackupId: 7"; a null BackupId leaves
        /// nothing after the colon.
        /// </summary>
        public override string ToString() => $"{nameof(JobId)}: {JobId}; {nameof(BackupId)}: {BackupId}";
    }
}
