namespace Net.Tortevik.DorneDex.Web.Client.JobTrace
{
	/// <summary>
	/// Data contract of the web service (JobTrace): JobBackupLogParamRecord.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "JobBackupLogParamRecord", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Backup")]
	public partial class JobBackupLogParamRecord : System.Runtime.Serialization.IExtensibleDataObject
	{
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

		/// <summary>
		/// Holds the same pair as BackupLogParameter, but the element names differ: ParamName and
		/// ParamValue.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public string ParamName { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string ParamValue { get; set; }
	}
}
