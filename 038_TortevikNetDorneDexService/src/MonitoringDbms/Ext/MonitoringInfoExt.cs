/*
 * Copies monitoring records from the log model types into the matching web client model types,
 * field for field, so they can be sent to remote services. Enum fields are converted by numeric
 * value, so a value that the target enum does not define is passed through unchanged.
 */
namespace Tortevik.Net.DorneDex.Service.MonitoringDbms.Ext {
    using LogStateDbms = global::Net.Tortevik.DorneDex.Log.StateDbms;
    using WebStateDbms = global::Net.Tortevik.DorneDex.Web.Client.MonitoringDataBase;
    using LogFolder = global::Net.Tortevik.DorneDex.Log.MonitoringFolder;
    using WebFolder = global::Net.Tortevik.DorneDex.Web.Client.MonitoringFolder;


    internal static class MonitoringInfoExt {

        internal static WebStateDbms.StateDbmsInfo ToWebData(this LogStateDbms.StateDbmsInfo x) {
            return new WebStateDbms.StateDbmsInfo() {
                ErrorDetail = x.ErrorDetail,
                ServerName = x.ServerName,
                ServerType = (WebStateDbms.ServerType)x.ServerType,
                StateActivityDbms = (WebStateDbms.StateActivityDbms)x.StateActivityDbms,
                StateDate = x.StateDate,
                TimePreviosStateChange = x.TimePreviosStateChange
            };
        }

        /// <summary>
        /// The folder record is copied as it is, including the delete flag and the unreliable-size
        /// value.
        /// </summary>
        internal static WebFolder.FolderDataInfo ToWebData(this LogFolder.FolderDataInfo x) {
            return new WebFolder.FolderDataInfo() {
                FolderGlobalId = x.FolderGlobalId,
                FolderId = x.FolderId,
                FolderName = x.FolderName,
                IsDeleteFolder = x.IsDeleteFolder,
                LastUpdate = x.LastUpdate,
                ParentId = x.ParentId,
                Size = x.Size,
                StateDate = x.StateDate,
                UnreliableSize = x.UnreliableSize
            };
        }

    }
}
