namespace Net.Tortevik.DorneDex.Web.Client.JobTrace
{
	/// <summary>
	/// Data contract of the web service (JobTrace): JobRunsTooLongAlertDto.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "JobRunsTooLongAlertDto", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Backup")]
	public partial class JobRunsTooLongAlertDto : System.Runtime.Serialization.IExtensibleDataObject
	{
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

		/// <summary>
		/// A single string. The contract fixes no separator for several addresses.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public string EmailAddresses { get; set; }

		[System.Runtime.Serialization.DataMember]
		public int JobId { get; set; }

		[System.Runtime.Serialization.DataMember]
		public long? BackupId { get; set; }

		[System.Runtime.Serialization.DataMember]
		public System.DateTime StartetAtUtc { get; set; }

		/// <summary>
		/// TimeSpan is written in the XML duration format, so 90 minutes goes out as PT1H30M.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public System.TimeSpan Timeout { get; set; }
	}
}
