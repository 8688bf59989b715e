/*
 * Data contract naming a restore run by id, backup, restore type and destination.
 */
namespace Net.Tortevik.DorneDex.Log.RestoreJob
{
    using System.Runtime.Serialization;

    using Net.Tortevik.Client.Common.SyncToGlobalDB;

    using global::Tortevik.SqlServerMeta.Restore;

    [DataContract]
    public class RestoreRunInfo
    {
        [DataMember]
        public long? Id { get; set; }

        [DataMember]
        public long BackupId { get; set; }

        [DataMember]
        public RestoreType RestoreType { get; set; }

        [DataMember]
        public DestinationId DestinationId { get; set; }

        public override string ToString()
        {
            // nameof keeps the prefix in step with the class name. A null Id prints as empty, as
            // in "RestoreRunInfo. Id: . BackupId: 7."
            return string.Format("{0}. Id: {1}. BackupId: {2}. RestoreType: {3}. DestinationId: {4}.", 
                nameof(RestoreRunInfo),
                this.Id,
                this.BackupId,
                this.RestoreType,
                this.DestinationId);
        }
    }
}
