/*
 * Converts stored byte ids into DownloadStatus values through a switch over five named constants.
 */
namespace Net.Tortevik.DorneDex.Log.Download.Ext
{
    using System;

    public static class DownloadStatusExt
    {
        /// <summary>
        /// These must stay const and distinct, because the switch uses them as case labels and a
        /// duplicate value would not compile.
        /// </summary>
        public const byte CreatedDownloadStatusId = 0;
        public const byte InProgressDownloadStatusId = 1;
        public const byte CompleteDownloadStatusId = 2;
        public const byte ErrorDownloadStatusId = 3;
        /// <summary>
        /// GetDownloadStatus maps this id to DownloadStatus.Canceled.
        /// </summary>
        public const byte CanecelDownloadStatusId = 4;

        /// <summary>
        /// Ids 0 to 4 map to statuses; any other byte throws InvalidOperationException.
        /// </summary>
        public static DownloadStatus GetDownloadStatus(byte id)
        {
            // For example, id 2 matches CompleteDownloadStatusId and returns
            // DownloadStatus.Completed.
            switch (id)
            {
                case CreatedDownloadStatusId:
                    return DownloadStatus.Created;
                    
                case InProgressDownloadStatusId:
                    return DownloadStatus.InProgress;
                    
                case CompleteDownloadStatusId:
                    return DownloadStatus.Completed;

                case ErrorDownloadStatusId:
                    return DownloadStatus.Error;

                case CanecelDownloadStatusId:
                    return DownloadStatus.Canceled;

                // Throwing here keeps an unmapped id, such as 5, from being read as some default
                // status.
                default:
                    throw new InvalidOperationException("Unknown download status id");
            }
        }
    }
}
