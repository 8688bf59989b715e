namespace Net.Tortevik.DorneDex.Web.Client.DownloadTrace
{
	/// <summary>
	/// Data contract of the web service (DownloadTrace): DownloadBeginInfo.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "DownloadBeginInfo", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Download")]
	public partial class DownloadBeginInfo : System.Runtime.Serialization.IExtensibleDataObject
	{
		/// <summary>
		/// Unknown members from the service are kept here and sent back.
		/// </summary>
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

		[System.Runtime.Serialization.DataMember]
		public long? MessageId { get; set; }

		[System.Runtime.Serialization.DataMember]
		public long BackupObjectId { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string WorkingDir { get; set; }

		/// <summary>
		/// Not nullable, so an unset size is sent as 0.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public long TotalSize { get; set; }

		[System.Runtime.Serialization.DataMember]
		public System.DateTime? StartTime { get; set; }
	}
}
