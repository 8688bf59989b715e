namespace Net.Tortevik.DorneDex.Web.Client.JobTrace
{
	/// <summary>
	/// Data contract of the web service (JobTrace): BackupMailLogInfo.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "BackupMailLogInfo", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Backup")]
	public partial class BackupMailLogInfo : System.Runtime.Serialization.IExtensibleDataObject
	{
		/// <summary>
		/// This Enabled and FailureMailCondition.Enabled are separate flags. A nested contract left
		/// null is sent as nil.
		/// </summary>
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

		[System.Runtime.Serialization.DataMember]
		public bool Enabled { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string ServiceName { get; set; }

		[System.Runtime.Serialization.DataMember]
		public SmtpInfo SmtpInfo { get; set; }

		[System.Runtime.Serialization.DataMember]
		public FailureMailCondition FailureMailCondition { get; set; }
	}
}
