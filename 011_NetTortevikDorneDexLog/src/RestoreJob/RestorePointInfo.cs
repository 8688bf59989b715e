/*
 * Plain class, not a data contract, that tracks one restore point: backup time, object type,
 * download and restore start and end times, sizes and two statuses. ToString lists every property
 * in a fixed order.
 */
namespace Net.Tortevik.DorneDex.Log.RestoreJob
{
    using System;

    using Net.Tortevik.DorneDex.Log.Backup;
    using Net.Tortevik.DorneDex.Log.RestoreJob.Enum;

    public class RestorePointInfo
    {
        /// <summary>
        /// Most values here are nullable and print as empty in ToString when unset.
        /// </summary>
        public long? Id { get; set; }

        public long RestoreObjectId { get; set; }

        public DateTime? BackupAt { get; set; }

        public ObjectType ObjectType { get; set; }

        public DateTime? DownloadStartTime { get; set; }

        public DateTime? DownloadEndTime { get; set; }

        public DateTime? RestoreStartTime { get; set; }

        public DateTime? RestoreEndTime { get; set; }

        public long? Size { get; set; }

        public long? ArchiveSize { get; set; }

        public DownloadFileStatus DownloadStatus { get; set; }

        public RestoreStatus RestoreStatus { get; set; }

        public override string ToString()
        {
            // Placeholders 0 to 11 match the twelve arguments in order. Adding a property needs
            // both a new placeholder and a new argument; otherwise the text misaligns, or
            // string.Format throws FormatException when a placeholder has no argument.
            return
                string.Format(
                    "{{ Id: {0}, RestoreObjectId: {1}, BackupAt: {2}, ObjectType: {3}, DownloadStartTime: {4}, DownloadEndTime: {5}, RestoreStartTime: {6}, RestoreEndTime: {7}, Size: {8}, ArchiveSize: {9}, DownloadStatus: {10}, RestoreStatus: {11} }}",
                    this.Id,
                    this.RestoreObjectId,
                    this.BackupAt,
                    this.ObjectType,
                    this.DownloadStartTime,
                    this.DownloadEndTime,
                    this.RestoreStartTime,
                    this.RestoreEndTime,
                    this.Size,
                    this.ArchiveSize,
                    this.DownloadStatus,
                    this.RestoreStatus);
        }
    }
}
