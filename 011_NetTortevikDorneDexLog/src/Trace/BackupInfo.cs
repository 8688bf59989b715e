/*
 * Serializable summary of one backup run: job, backup type, success, start and end times,
 * per-object results and objects, application version, status, mode, license, credentials and
 * sizes. Only [DataMember] properties go through the data contract serializer. WebLogState and
 * BackupKey have none, so they stay local to the process. ToString gives a single-line dump for
 * logs.
 */
using System;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Log.Prinora;
using System.Runtime.Serialization;

namespace Net.Tortevik.DorneDex.Log.Trace
{
    [DataContract]
    public class BackupInfo
    {
        /// <summary>
        /// Centrinės duomenų bazės įrašo automatinis ID.
        /// Sistemos reikalams naudoti negalima, naudoti CentralBackupLogId.
        /// </summary>
        [DataMember]
        public long? BackupId { get; set; }

        [DataMember]
        public int JobId { get; set; }

        [DataMember]
        public char BackupType { get; set; }

        [DataMember]
        public bool IsSuccess { get; set; }

        /// <summary>
        /// Pradžios data
        /// </summary>
        [DataMember]
        public DateTime StartTime { get; set; }

        /// <summary>
        /// Pabaigos data
        /// </summary>
        [DataMember]
        public DateTime EndTime { get; set; }

        [DataMember]
        public BackupObjectResultInfo[] BackupObjectResults { get; set; }

        /// <summary>
        /// Object duomenys
        /// </summary>
        [DataMember]
        public BackupObjectInfo[] BackupObjects { get; set; }

        [DataMember]
        public int MajorAppVersion { get; set; }

        [DataMember]
        public int MinorAppVersion { get; set; }

        /// <summary>
        /// The wire name is "PathAppVersion", not the property name, so existing serialized data
        /// keeps matching only while this Name is left as it is.
        /// </summary>
        [DataMember(Name = "PathAppVersion")]
        public int PatchAppVersion { get; set; }

        [DataMember]
        public short BackupStatus { get; set; }

        [DataMember]
        public int ModeId { get; set; }

        /// <summary>
        /// WebLogState and BackupKey have no [DataMember], so a data contract round trip leaves
        /// them at their defaults.
        /// </summary>
        public WebLogState WebLogState { get; set; }

        public string BackupKey { get; set; }

        [DataMember]
        public long? LicenseId { get; set; }

        /// <summary>
        /// Serialized under the name JobCredentialsIdField rather than the property name.
        /// </summary>
        [DataMember(Name = "JobCredentialsIdField")]
        public JobCredentialsId JobCredentialsId { get; set; }

        [DataMember]
        public long Size { get; set; }

        [DataMember]
        public long ArchiveSize { get; set; }

        /// <summary>
        /// Arrays are reported by count, and a null array prints as 0, so the string stays short
        /// however many objects a run has. Unset nullable IDs print as empty text between the
        /// quotes.
        /// </summary>
        public override string ToString()
            => $"{nameof(BackupId)}:\"{BackupId}\"; {nameof(JobId)}:\"{JobId}\"; {nameof(BackupType)}:\"{BackupType}\"; " +
                $"{nameof(IsSuccess)}:\"{IsSuccess}\"; {nameof(StartTime)}:\"{StartTime}\"; {nameof(EndTime)}:\"{EndTime}\"; " +
                $"{nameof(BackupObjectResults)}.{nameof(BackupObjectResults.Length)}:\"{BackupObjectResults?.Length ?? 0}\"; " +
                $"{nameof(BackupObjects)}.{nameof(BackupObjects.Length)}:\"{BackupObjects?.Length ?? 0}\"; " +
                $"{nameof(MajorAppVersion)}:\"{MajorAppVersion}\"; {nameof(MinorAppVersion)}:\"{MinorAppVersion}\"; " +
                $"{nameof(PatchAppVersion)}:\"{PatchAppVersion}\"; {nameof(BackupStatus)}:\"{BackupStatus}\"; {nameof(ModeId)}:\"{ModeId}\"; " +
                $"{nameof(WebLogState)}:\"{WebLogState}\"; {nameof(BackupKey)}:\"{BackupKey}\"; \"{nameof(LicenseId)}\":\"{LicenseId}\"; " +
                $"{nameof(JobCredentialsId)}:\"{JobCredentialsId}\"; {nameof(Size)}:\"{Size}\"; {nameof(ArchiveSize)}:\"{ArchiveSize}\"";
    }
}
