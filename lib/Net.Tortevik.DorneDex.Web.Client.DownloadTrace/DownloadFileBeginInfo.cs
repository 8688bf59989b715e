namespace Net.Tortevik.DorneDex.Web.Client.DownloadTrace
{
	/// <summary>
	/// Data contract of the web service (DownloadTrace): DownloadFileBeginInfo.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "DownloadFileBeginInfo", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Download")]
	public partial class DownloadFileBeginInfo : System.Runtime.Serialization.IExtensibleDataObject
	{
		/// <summary>
		/// Unknown members from the service are kept here and sent back.
		/// </summary>
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

		[System.Runtime.Serialization.DataMember]
		public long DownloadId { get; set; }

		/// <summary>
		/// BeginFileDownload returns DownloadFileRunParameters, which carries this id and
		/// DownloadId back together.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public long BackupObjectFileId { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string FileName { get; set; }

		[System.Runtime.Serialization.DataMember]
		public long TotalSize { get; set; }

		[System.Runtime.Serialization.DataMember]
		public System.DateTime? StartTime { get; set; }
	}
}
