namespace Net.Tortevik.DorneDex.Web.Client.BackupLog
{
	/// <summary>
	/// Data contract of the web service (BackupLog): CleanupInfo.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "CleanupInfo", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Backup")]
	public partial class CleanupInfo : System.Runtime.Serialization.IExtensibleDataObject
	{
		/// <summary>
		/// The serializer writes members in alphabetical order, not in the order declared here.
		/// Renaming a property renames its element on the wire.
		/// </summary>
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

		[System.Runtime.Serialization.DataMember]
		public int JobId { get; set; }

		[System.Runtime.Serialization.DataMember]
		public int? DestinationId { get; set; }

		[System.Runtime.Serialization.DataMember]
		public BackupObjectType BackupObjectType { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string ObjectName { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string BinLogObjectName { get; set; }

		/// <summary>
		/// TimeSpan is sent as an xs:duration, so 30 days becomes P30D. Null leaves the period
		/// unset rather than zero.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public System.TimeSpan? KeepFullBackups { get; set; }

		[System.Runtime.Serialization.DataMember]
		public System.TimeSpan? KeepIncBackups { get; set; }

		[System.Runtime.Serialization.DataMember]
		public int? Limit { get; set; }
	}
}
