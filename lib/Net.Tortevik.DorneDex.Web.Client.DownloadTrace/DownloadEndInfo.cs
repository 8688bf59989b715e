namespace Net.Tortevik.DorneDex.Web.Client.DownloadTrace
{
	/// <summary>
	/// Data contract of the web service (DownloadTrace): DownloadEndInfo.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "DownloadEndInfo", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Download")]
	public partial class DownloadEndInfo : System.Runtime.Serialization.IExtensibleDataObject
	{
		/// <summary>
		/// Unknown members from the service are kept here and sent back.
		/// </summary>
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

		[System.Runtime.Serialization.DataMember]
		public long BackupObjectId { get; set; }

		/// <summary>
		/// BackupDownload's DownloadRunParameters are the only shown source of a DownloadId.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public long DownloadId { get; set; }

		[System.Runtime.Serialization.DataMember]
		public DownloadStatus Status { get; set; }

		[System.Runtime.Serialization.DataMember]
		public System.DateTime? EndTime { get; set; }

		/// <summary>
		/// Null means no progress value was sent, which differs from 0 bytes.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public long? ProgressSize { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string Message { get; set; }
	}
}
