namespace Net.Tortevik.DorneDex.Web.Client.DownloadTrace
{
	/// <summary>
	/// Data contract of the web service (DownloadTrace): DownloadFileEndInfo.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "DownloadFileEndInfo", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Download")]
	public partial class DownloadFileEndInfo : System.Runtime.Serialization.IExtensibleDataObject
	{
		/// <summary>
		/// Unknown members from the service are kept here and sent back.
		/// </summary>
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

		[System.Runtime.Serialization.DataMember]
		public long DownloadId { get; set; }

		[System.Runtime.Serialization.DataMember]
		public long BackupObjectFileId { get; set; }

		/// <summary>
		/// Both sizes are nullable here, while TotalSize is required in DownloadFileBeginInfo. Null
		/// is sent as nil, not 0.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public long? ProgressSize { get; set; }

		[System.Runtime.Serialization.DataMember]
		public long? TotalSize { get; set; }

		[System.Runtime.Serialization.DataMember]
		public System.DateTime? EndTime { get; set; }

		[System.Runtime.Serialization.DataMember]
		public DownloadStatus Status { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string Message { get; set; }
	}
}
