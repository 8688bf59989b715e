namespace Net.Tortevik.DorneDex.Web.Client.JobTrace
{
	/// <summary>
	/// Data contract of the web service (JobTrace): BackupLogParameter.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "BackupLogParameter", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Backup")]
	public partial class BackupLogParameter : System.Runtime.Serialization.IExtensibleDataObject
	{
		/// <summary>
		/// Kept in an array, so nothing here stops two parameters from sharing a Name.
		/// </summary>
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string Name { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string Value { get; set; }
	}
}
