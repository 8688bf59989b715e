namespace Net.Tortevik.DorneDex.Web.Client.JobTrace
{
	/// <summary>
	/// Data contract of the web service (JobTrace): ImportJobResultDto.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "ImportJobResultDto", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Backup")]
	public partial class ImportJobResultDto : System.Runtime.Serialization.IExtensibleDataObject
	{
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

		/// <summary>
		/// Not nullable here, while MessageId is nullable in BackupItemInfo and DownloadBeginInfo.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public long MessageId { get; set; }

		[System.Runtime.Serialization.DataMember]
		public int JobId { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string JobName { get; set; }
	}
}
