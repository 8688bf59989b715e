namespace Net.Tortevik.DorneDex.Web.Client.RestoreTrace
{
	/// <summary>
	/// Data contract of the web service (RestoreTrace): RestoreInfo.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "RestoreInfo", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Restore")]
	public partial class RestoreInfo : System.Runtime.Serialization.IExtensibleDataObject
	{
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

		[System.Runtime.Serialization.DataMember]
		public long RestoreId { get; set; }

		[System.Runtime.Serialization.DataMember]
		public int AgentId { get; set; }

		[System.Runtime.Serialization.DataMember]
		public long BackupObjectId { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string ObjectName { get; set; }

		[System.Runtime.Serialization.DataMember]
		public RestoreStatus Status { get; set; }

		/// <summary>
		/// StartTime is not nullable, so it always has a value, at worst the DateTime default;
		/// EndTime is null while no end is known.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public System.DateTime StartTime { get; set; }

		[System.Runtime.Serialization.DataMember]
		public System.DateTime? EndTime { get; set; }

		[System.Runtime.Serialization.DataMember]
		public long? MessageId { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string Message { get; set; }

		/// <summary>
		/// LastRequestAt may be null, but LastRequestAge is a plain int and reads as 0 when absent,
		/// so a 0 age does not show that a request was made.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public System.DateTime? LastRequestAt { get; set; }

		[System.Runtime.Serialization.DataMember]
		public int LastRequestAge { get; set; }
	}
}
