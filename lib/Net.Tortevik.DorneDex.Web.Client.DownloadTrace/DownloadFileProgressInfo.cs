namespace Net.Tortevik.DorneDex.Web.Client.DownloadTrace
{
	/// <summary>
	/// Data contract of the web service (DownloadTrace): DownloadFileProgressInfo.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "DownloadFileProgressInfo", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Download")]
	public partial class DownloadFileProgressInfo : System.Runtime.Serialization.IExtensibleDataObject
	{
		/// <summary>
		/// Only the file id is sent, so the download it belongs to comes from the enclosing
		/// DownloadProgressInfo.
		/// </summary>
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

		[System.Runtime.Serialization.DataMember]
		public long BackupObjectFileId { get; set; }

		/// <summary>
		/// Required, while TotalSize is optional. With 512 of 2048 the share is 25%; with TotalSize
		/// null no share can be derived.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public long ProgressSize { get; set; }

		[System.Runtime.Serialization.DataMember]
		public long? TotalSize { get; set; }
	}
}
