using System.ServiceModel;
using Net.Tortevik.DorneDex.Log.Routines;

namespace Net.Tortevik.DorneDex.Log.Restore
{
	/// <summary>Client trace of database restoring</summary>
	[ServiceContract]
	public interface IRestoreTrace
	{
		/// <summary>Starting of restore of the specified database</summary>
		/// <param name="beginInfo">Information about database</param>
		/// <returns>Restore run parameters</returns>
		[OperationContract]
		RestoreRunParameters BeginRestore(RestoreBeginInfo beginInfo);

		/// <summary>Information about restore progress</summary>
		/// <param name="progressInfo">Information about restore progress</param>
		[OperationContract]
		void TraceRestore(RestoreProgressInfo progressInfo);

		/// <summary>End of restore</summary>
		/// <param name="processId">Process identifier</param>
		/// <param name="endInfo">End information</param>
		[OperationContract]
		void EndRestore(string processId, RestoreEndInfo endInfo);

		/// <summary>
		/// messageRef is the DataMessageRef type that IClientTrace.SendMessage returns.
		/// </summary>
		[OperationContract]
        RestoreInfo GetInfoByMessage(Messages.Client.Core.DataMessageRef messageRef);

        /// <summary>
        /// The list form of GetRestoreItem below. The two calls take different request types.
        /// </summary>
        [OperationContract]
        RestoreItemInfo[] GetRestoreItems(RestoreListRequest request);

        [OperationContract]
        RestoreItemInfo GetRestoreItem(RestoreItemRequest request);

        [OperationContract]
        void PingRestore(RestorePingInfo info);

        /// <summary>
        /// Start and end of decompression are reported as a pair keyed by the same backupObjectId.
        /// </summary>
        [OperationContract]
        void PrinoraStartDecompress(long backupObjectId);

        [OperationContract]
        void PrinoraEndDecompress(long backupObjectId);

        [OperationContract]
        void PrinoraProgressRestore(long backupObjectId, double progressOfRestore);

        [OperationContract]
		void SaveLocalRestoreFile(LocalRestoreFileInfo fileInfo);

        /// <summary>
        /// Batch form of SaveLocalRestoreFile with the same element type.
        /// </summary>
        [OperationContract]
        void SaveLocalRestoreFiles(LocalRestoreFileInfo[] fileInfos);

		/// <summary>
		/// Load and delete take the same request type, so one request selects the same files for
		/// both calls.
		/// </summary>
		[OperationContract]
		LocalRestoreFileInfo[] LoadLocalRestoreFiles(LocalRestoreFilesRequest request);

		[OperationContract]
		void DeleteLocalRestoreFiles(LocalRestoreFilesRequest request);
	}
}
