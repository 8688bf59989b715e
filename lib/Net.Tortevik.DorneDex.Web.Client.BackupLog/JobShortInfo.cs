namespace Net.Tortevik.DorneDex.Web.Client.BackupLog
{
	/// <summary>
	/// Data contract of the web service (BackupLog): JobShortInfo.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "JobShortInfo", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Backup")]
	public partial class JobShortInfo : System.Runtime.Serialization.IExtensibleDataObject
	{
		/// <summary>
		/// A DataMember without a Name uses the property name as its element name, so renaming a
		/// property here changes the message.
		/// </summary>
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

		[System.Runtime.Serialization.DataMember]
		public int JobId { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string JobName { get; set; }

		[System.Runtime.Serialization.DataMember]
		public int ClientId { get; set; }

		[System.Runtime.Serialization.DataMember]
		public int JobVersion { get; set; }
	}
}
